// The XML model's missing functions. An XmlNvMember is 84 bytes: three wstrings (name +0, type +28,
// count +56). An XmlAttribute is 100 bytes: three wstrings (id +0, name +28, EFS path +56) and the
// member vector at +84. Vectors (std.mo, std.mp, std.mq, std.hq, SAXStack) hold +4 first, +8 last,
// +12 end of storage.
internal partial class Module
{
  public static int dvk;

  public static unsafe void hqw(XmlNvMember* target, XmlNvMember* source)
  {
    lem((std.bk*)target, (std.bk*)source);
    lem((std.bk*)((byte*)target + 28), (std.bk*)((byte*)source + 28));
    lem((std.bk*)((byte*)target + 56), (std.bk*)((byte*)source + 56));
  }

  public static unsafe void hqx(XmlNvMember* target)
  {
    lek((std.bk*)target);
    lek((std.bk*)((byte*)target + 28));
    lek((std.bk*)((byte*)target + 56));
  }

  public static unsafe XmlNvMember* hwh(std.mo.const_iterator first, std.mo.const_iterator last, XmlNvMember* destination, std.mt* allocator, std._Nonscalar_ptr_iterator_tag tag)
  {
    return hwk(*(XmlNvMember**)&first, *(XmlNvMember**)&last, destination, allocator, tag);
  }

  /// <summary>
  /// Copy-constructs [first, last) into raw memory at destination; returns one past the last built.
  /// </summary>
  public static unsafe XmlNvMember* hwk(XmlNvMember* first, XmlNvMember* last, XmlNvMember* destination, std.mt* allocator, std._Nonscalar_ptr_iterator_tag tag)
  {
    for (; first != last; first = (XmlNvMember*)((byte*)first + 84))
    {
      hqw(destination, first);
      destination = (XmlNvMember*)((byte*)destination + 84);
    }
    return destination;
  }

  public static unsafe uint hso(std.mo* members)
  {
    uint first = (uint)*(int*)((byte*)members + 4);
    return first == 0u ? 0u : (uint)((*(int*)((byte*)members + 8) - (int)first) / 84);
  }

  /// <summary>
  /// As AllocateBuffer, for 84-byte members: an empty vector with room for count; false for 0.
  /// </summary>
  public static unsafe bool hsq(std.mo* members, uint count)
  {
    *(int*)((byte*)members + 4) = 0;
    *(int*)((byte*)members + 8) = 0;
    *(int*)((byte*)members + 12) = 0;
    if (count == 0u)
      return false;
    // 51130563 × 84 is the largest byte count of members that fits in 32 bits.
    if (51130563u < count)
      hyb((std.mq*)members);
    int storage = (int)@new(count * 84u);
    *(int*)((byte*)members + 4) = storage;
    *(int*)((byte*)members + 8) = storage;
    *(int*)((byte*)members + 12) = storage + (int)(count * 84u);
    return true;
  }

  public static unsafe void hre(XmlAttribute* target, XmlAttribute* source)
  {
    lem((std.bk*)target, (std.bk*)source);
    lem((std.bk*)((byte*)target + 28), (std.bk*)((byte*)source + 28));
    lem((std.bk*)((byte*)target + 56), (std.bk*)((byte*)source + 56));
    std.mo* members = (std.mo*)((byte*)target + 84);
    std.mo* sourceMembers = (std.mo*)((byte*)source + 84);
    if (hsq(members, hso(sourceMembers)))
    {
      std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
      *(int*)((byte*)members + 8) = (int)hwk((XmlNvMember*)*(int*)((byte*)sourceMembers + 4), (XmlNvMember*)*(int*)((byte*)sourceMembers + 8), (XmlNvMember*)*(int*)((byte*)members + 4), (std.mt*)members, tag);
    }
  }

  public static unsafe void hqy(XmlAttribute* target)
  {
    lek((std.bk*)target);
    lek((std.bk*)((byte*)target + 28));
    lek((std.bk*)((byte*)target + 56));
    ClearMo((std.mo*)((byte*)target + 84));
  }

  public static unsafe XmlAttribute* hwj(std.mp.const_iterator first, std.mp.const_iterator last, XmlAttribute* destination, std.mu* allocator, std._Nonscalar_ptr_iterator_tag tag)
  {
    return iak(*(XmlAttribute**)&first, *(XmlAttribute**)&last, destination, allocator, tag);
  }

  public static unsafe XmlAttribute* iak(XmlAttribute* first, XmlAttribute* last, XmlAttribute* destination, std.mu* allocator, std._Nonscalar_ptr_iterator_tag tag)
  {
    for (; first != last; first = (XmlAttribute*)((byte*)first + 100))
    {
      hre(destination, first);
      destination = (XmlAttribute*)((byte*)destination + 100);
    }
    return destination;
  }

  public static unsafe void iag(XmlAttribute* first, uint count, XmlAttribute* value, std.mu* allocator, std._Nonscalar_ptr_iterator_tag tag)
  {
    for (; count > 0u; count--)
    {
      hre(first, value);
      first = (XmlAttribute*)((byte*)first + 100);
    }
  }

  public static unsafe void hys(std.bk* first, uint count, std.bk* value, std.nb* allocator, std._Nonscalar_ptr_iterator_tag tag)
  {
    for (; count > 0u; count--)
    {
      lem(first, value);
      first = (std.bk*)((byte*)first + 28);
    }
  }

  public static unsafe std.bk* hyx(std.bk* first, std.bk* last, std.bk* destination, std.nb* allocator, std._Nonscalar_ptr_iterator_tag tag)
  {
    for (; first != last; first = (std.bk*)((byte*)first + 28))
    {
      lem(destination, first);
      destination = (std.bk*)((byte*)destination + 28);
    }
    return destination;
  }

  public static unsafe void hyb(std.mq* vector)
  {
    throw new System.InvalidOperationException("vector<T> too long");
  }

  /// <summary>
  /// Destroys the wstrings and empties the vector; the block stays allocated for reuse.
  /// </summary>
  public static unsafe void her(std.hq* vector)
  {
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    DestroyRangeWithAlloc((std.bk*)*(int*)((byte*)vector + 4), (std.bk*)*(int*)((byte*)vector + 8), (std.nb*)vector, tag);
    *(int*)((byte*)vector + 8) = *(int*)((byte*)vector + 4);
  }

  public static unsafe void ija(SAXStack* stack)
  {
    delete((void*)*(int*)((byte*)stack + 4));
    *(int*)((byte*)stack + 4) = 0;
    *(int*)((byte*)stack + 8) = 0;
    *(int*)((byte*)stack + 12) = 0;
  }

  public static unsafe void ibn(std.nj* target, std.nj* source)
  {
    *(long*)target = *(long*)source;
  }
}
