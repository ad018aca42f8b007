// The XML model's missing functions. An XmlNvMember is 84 bytes: three wstrings (name +0, type +28,
// count +56). An XmlAttribute is 100 bytes: three wstrings (id +0, name +28, EFS path +56) and the
// member vector at +84. Vectors (XmlNvMemberVector, XmlNvVector, WStringVector, SourceEntryVector, SAXStack) hold +4 first, +8 last,
// +12 end of storage.
internal partial class Module
{
  public static int DefinitionCounter;

  /// <summary>
  /// Builds a member in raw storage by copy-constructing its three wstrings at offsets 0, 28 and 56
  /// from the source's. Nothing already at target is destroyed first, so call it only on unbuilt
  /// memory or after DestructXmlNvMember.
  /// </summary>
  public static unsafe void CopyConstructXmlNvMember(XmlNvMember* target, XmlNvMember* source)
  {
    CopyConstructText((std.wstring*)target, (std.wstring*)source);
    CopyConstructText((std.wstring*)((byte*)target + 28), (std.wstring*)((byte*)source + 28));
    CopyConstructText((std.wstring*)((byte*)target + 56), (std.wstring*)((byte*)source + 56));
  }

  /// <summary>
  /// Destroys the three wstrings of one member; the 84 bytes of the member itself stay allocated,
  /// since they belong to the vector that holds it.
  /// </summary>
  public static unsafe void DestructXmlNvMember(XmlNvMember* target)
  {
    DestroyText((std.wstring*)target);
    DestroyText((std.wstring*)((byte*)target + 28));
    DestroyText((std.wstring*)((byte*)target + 56));
  }

  /// <summary>
  /// Reads each const_iterator's first pointer-sized field as the raw element pointer, then hands
  /// over to the pointer version with the same allocator and tag.
  /// </summary>
  public static unsafe XmlNvMember* UninitializedCopyMembersCore(XmlNvMemberVector.const_iterator first, XmlNvMemberVector.const_iterator last, XmlNvMember* destination, XmlNvMemberAllocator* allocator, std._Nonscalar_ptr_iterator_tag tag)
  {
    return UninitializedCopyXmlNvMembers(*(XmlNvMember**)&first, *(XmlNvMember**)&last, destination, allocator, tag);
  }

  /// <summary>
  /// Copy-constructs [first, last) into raw memory at destination; returns one past the last built.
  /// </summary>
  public static unsafe XmlNvMember* UninitializedCopyXmlNvMembers(XmlNvMember* first, XmlNvMember* last, XmlNvMember* destination, XmlNvMemberAllocator* allocator, std._Nonscalar_ptr_iterator_tag tag)
  {
    // Steps 84 bytes, one member, at a time and stops only when first equals last exactly, so
    // [first, last) must span a whole number of members.
    for (; first != last; first = (XmlNvMember*)((byte*)first + 84))
    {
      CopyConstructXmlNvMember(destination, first);
      destination = (XmlNvMember*)((byte*)destination + 84);
    }
    // For example, copying three members to destination D returns D + 252, which callers store as
    // the new last pointer of the target vector.
    return destination;
  }

  public static unsafe uint XmlNvMemberCount(XmlNvMemberVector* members)
  {
    // A first pointer of 0 marks a vector that was never allocated; it gives a count of 0 without
    // last being read.
    uint first = (uint)*(int*)((byte*)members + 4);
    // The count is the byte distance from first (+4) to last (+8) divided by 84, e.g. first 0x1000
    // and last 0x10FC give 252 / 84 = 3.
    return first == 0u ? 0u : (uint)((*(int*)((byte*)members + 8) - (int)first) / 84);
  }

  /// <summary>
  /// As AllocateBuffer, for 84-byte members: an empty vector with room for count; false for 0.
  /// </summary>
  public static unsafe bool AllocateXmlNvMembers(XmlNvMemberVector* members, uint count)
  {
    *(int*)((byte*)members + 4) = 0;
    *(int*)((byte*)members + 8) = 0;
    *(int*)((byte*)members + 12) = 0;
    // The three pointers are zeroed before this check, so a request for 0 still leaves a valid
    // empty vector, and false tells the caller there is nothing to copy.
    if (count == 0u)
      return false;
    // 51130563 × 84 is the largest byte count of members that fits in 32 bits.
    if (51130563u < count)
      ThrowWStringVectorTooLong((WStringVector*)members);
    // first and last both start at the new block, so the vector holds no members yet; end is set
    // count × 84 bytes on, e.g. 3 members give storage + 252.
    int storage = (int)@new(count * 84u);
    *(int*)((byte*)members + 4) = storage;
    *(int*)((byte*)members + 8) = storage;
    *(int*)((byte*)members + 12) = storage + (int)(count * 84u);
    return true;
  }

  /// <summary>
  /// Copies an attribute into raw storage: the three wstrings, then a member vector whose capacity
  /// is exactly the source's member count. When the source has no members, the target's vector
  /// keeps null pointers.
  /// </summary>
  public static unsafe void CopyConstructXmlNv(XmlAttribute* target, XmlAttribute* source)
  {
    CopyConstructText((std.wstring*)target, (std.wstring*)source);
    CopyConstructText((std.wstring*)((byte*)target + 28), (std.wstring*)((byte*)source + 28));
    CopyConstructText((std.wstring*)((byte*)target + 56), (std.wstring*)((byte*)source + 56));
    XmlNvMemberVector* members = (XmlNvMemberVector*)((byte*)target + 84);
    XmlNvMemberVector* sourceMembers = (XmlNvMemberVector*)((byte*)source + 84);
    if (AllocateXmlNvMembers(members, XmlNvMemberCount(sourceMembers)))
    {
      // After the copy, its returned one-past pointer becomes the target's last (+8), so last
      // equals end once all members are built.
      std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
      *(int*)((byte*)members + 8) = (int)UninitializedCopyXmlNvMembers((XmlNvMember*)*(int*)((byte*)sourceMembers + 4), (XmlNvMember*)*(int*)((byte*)sourceMembers + 8), (XmlNvMember*)*(int*)((byte*)members + 4), (XmlNvMemberAllocator*)members, tag);
    }
  }

  /// <summary>
  /// Tears down an attribute in the reverse of the copy's layout work: the three wstrings, then the
  /// member vector at +84 through ClearXmlNvMemberVector.
  /// </summary>
  public static unsafe void DestructXmlNv(XmlAttribute* target)
  {
    DestroyText((std.wstring*)target);
    DestroyText((std.wstring*)((byte*)target + 28));
    DestroyText((std.wstring*)((byte*)target + 56));
    ClearXmlNvMemberVector((XmlNvMemberVector*)((byte*)target + 84));
  }

  /// <summary>
  /// Same unwrapping as for member iterators, here for 100-byte attributes.
  /// </summary>
  public static unsafe XmlAttribute* UninitializedCopyNvsCore(XmlNvVector.const_iterator first, XmlNvVector.const_iterator last, XmlAttribute* destination, XmlNvAllocator* allocator, std._Nonscalar_ptr_iterator_tag tag)
  {
    return UninitializedCopyXmlNvs(*(XmlAttribute**)&first, *(XmlAttribute**)&last, destination, allocator, tag);
  }

  public static unsafe XmlAttribute* UninitializedCopyXmlNvs(XmlAttribute* first, XmlAttribute* last, XmlAttribute* destination, XmlNvAllocator* allocator, std._Nonscalar_ptr_iterator_tag tag)
  {
    // Advances 100 bytes, one attribute, per step; first must land exactly on last.
    for (; first != last; first = (XmlAttribute*)((byte*)first + 100))
    {
      CopyConstructXmlNv(destination, first);
      destination = (XmlAttribute*)((byte*)destination + 100);
    }
    return destination;
  }

  /// <summary>
  /// Builds count copies of one value side by side; a count of 0 builds nothing. No end pointer is
  /// returned, so the caller works it out as first + count × 100.
  /// </summary>
  public static unsafe void UninitializedFillXmlNvs(XmlAttribute* first, uint count, XmlAttribute* value, XmlNvAllocator* allocator, std._Nonscalar_ptr_iterator_tag tag)
  {
    for (; count > 0u; count--)
    {
      CopyConstructXmlNv(first, value);
      first = (XmlAttribute*)((byte*)first + 100);
    }
  }

  /// <summary>
  /// Builds count copies of one wstring in 28-byte steps; nothing is returned, and a count of 0
  /// builds nothing.
  /// </summary>
  public static unsafe void UninitializedFillWStrings(std.wstring* first, uint count, std.wstring* value, WStringAllocator* allocator, std._Nonscalar_ptr_iterator_tag tag)
  {
    for (; count > 0u; count--)
    {
      CopyConstructText(first, value);
      first = (std.wstring*)((byte*)first + 28);
    }
  }

  /// <summary>
  /// Same copy loop as the member and attribute versions, in 28-byte wstring steps, returning one
  /// past the last string built.
  /// </summary>
  public static unsafe std.wstring* UninitializedCopyWStrings(std.wstring* first, std.wstring* last, std.wstring* destination, WStringAllocator* allocator, std._Nonscalar_ptr_iterator_tag tag)
  {
    for (; first != last; first = (std.wstring*)((byte*)first + 28))
    {
      CopyConstructText(destination, first);
      destination = (std.wstring*)((byte*)destination + 28);
    }
    return destination;
  }

  /// <summary>
  /// The vector argument is never read; AllocateXmlNvMembers also calls this through a cast when
  /// its count is too large.
  /// </summary>
  public static unsafe void ThrowWStringVectorTooLong(WStringVector* vector)
  {
    throw new System.InvalidOperationException("vector<T> too long");
  }

  /// <summary>
  /// Destroys the wstrings and empties the vector; the block stays allocated for reuse.
  /// </summary>
  public static unsafe void ClearSourceEntries(SourceEntryVector* vector)
  {
    // The entries are destroyed as 28-byte wstrings from first (+4) to last (+8); afterwards last
    // is reset to first while end stays put, so the capacity remains.
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    DestroyRangeWithAlloc((std.wstring*)*(int*)((byte*)vector + 4), (std.wstring*)*(int*)((byte*)vector + 8), (WStringAllocator*)vector, tag);
    *(int*)((byte*)vector + 8) = *(int*)((byte*)vector + 4);
  }

  public static unsafe void FreeSaxStack(SAXStack* stack)
  {
    // Only the block at +4 is released; zeroing all three pointers afterwards leaves an empty
    // stack, so a later call deletes a null pointer.
    delete((void*)*(int*)((byte*)stack + 4));
    *(int*)((byte*)stack + 4) = 0;
    *(int*)((byte*)stack + 8) = 0;
    *(int*)((byte*)stack + 12) = 0;
  }

  /// <summary>
  /// The item is copied as one 8-byte value.
  /// </summary>
  public static unsafe void CopySourceStackItem(SourceStackItem* target, SourceStackItem* source)
  {
    *(long*)target = *(long*)source;
  }
}
