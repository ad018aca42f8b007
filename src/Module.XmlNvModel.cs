internal partial class Module
{
  public static unsafe StackElement* AllocateStackElements(uint count, StackElement* hint)
  {
    return (StackElement*)@new(count << 3);
  }

  public static unsafe void ReleaseStackElement(StackElement* element)
  {
  }

  public static unsafe void ReleaseStackElementPointer(StackElement** element)
  {
  }

  /// <summary>
  /// Returns the first argument unchanged and ignores other, so converting between these allocator
  /// types carries no state.
  /// </summary>
  public static unsafe StackElementPointerAllocator* CastStackElementPointerAllocator(StackElementPointerAllocator* allocator, StackElementAllocator* other)
  {
    return allocator;
  }

  public static unsafe StackElement** AllocateStackElementPointers(uint count, StackElement** hint)
  {
    return (StackElement**)@new(count << 2);
  }

  /// <summary>
  /// Assigns the three 28-byte texts at offsets 0, 28 and 56, which together fill an 84-byte
  /// member, and returns target so calls can chain.
  /// </summary>
  public static unsafe XmlNvMember* AssignXmlNvMember(XmlNvMember* target, XmlNvMember* source)
  {
    AssignText((std.wstring*)target, (std.wstring*)source);
    AssignText((std.wstring*)((byte*)target + 28), (std.wstring*)((byte*)source + 28));
    AssignText((std.wstring*)((byte*)target + 56), (std.wstring*)((byte*)source + 56));
    return target;
  }

  /// <summary>
  /// Only builds a default iterator tag so the call reaches the non-scalar overload of
  /// UninitializedCopyMembersCore; the copying happens there.
  /// </summary>
  public static unsafe XmlNvMember* UninitializedCopyMembers(XmlNvMemberVector.const_iterator first, XmlNvMemberVector.const_iterator last, XmlNvMember* destination, XmlNvMemberAllocator* allocator)
  {
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    return UninitializedCopyMembersCore(first, last, destination, allocator, tag);
  }

  /// <summary>
  /// Same forwarding pattern as UninitializedCopyMembers, for 100-byte attribute records instead of
  /// 84-byte members.
  /// </summary>
  public static unsafe XmlAttribute* UninitializedCopyNvs(XmlNvVector.const_iterator first, XmlNvVector.const_iterator last, XmlAttribute* destination, XmlNvAllocator* allocator)
  {
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    return UninitializedCopyNvsCore(first, last, destination, allocator, tag);
  }

  /// <summary>
  /// Neither pointer is read; only the returned tag type matters, marking members as needing
  /// per-element construction and destruction.
  /// </summary>
  public static unsafe std._Nonscalar_ptr_iterator_tag MemberPointerIteratorTag(XmlNvMember** first, XmlNvMember** last)
  {
    return default(std._Nonscalar_ptr_iterator_tag);
  }

  public static unsafe std._Nonscalar_ptr_iterator_tag NvPointerIteratorTag(XmlAttribute** first, XmlAttribute** last)
  {
    return default(std._Nonscalar_ptr_iterator_tag);
  }

  /// <summary>
  /// Runs DestructXmlNvMember on each 84-byte member in [first, last). The loop stops only when
  /// first lands exactly on last, so the byte distance must be a multiple of 84. No storage is
  /// freed.
  /// </summary>
  public static unsafe void DestroyXmlNvMembers(XmlNvMember* first, XmlNvMember* last, XmlNvMemberAllocator* allocator, std._Nonscalar_ptr_iterator_tag tag)
  {
    if (first != last)
    {
      do
      {
        DestructXmlNvMember(first);
        first = (XmlNvMember*)((byte*)first + 84);
      }
      while (first != last);
    }
  }

  /// <summary>
  /// Goes through the uninitialized copy, so members are built in raw memory at destination rather
  /// than assigned over live ones.
  /// </summary>
  public static unsafe XmlNvMember* CopyXmlNvMembers(XmlNvMember* first, XmlNvMember* last, XmlNvMember* destination, XmlNvMemberAllocator* allocator)
  {
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    return UninitializedCopyXmlNvMembers(first, last, destination, allocator, tag);
  }

  /// <summary>
  /// Walks both ranges from their ends toward the start, so a destination overlapping the source at
  /// higher addresses is read before it is overwritten; destination slots must already hold live
  /// members.
  /// </summary>
  public static unsafe XmlNvMember* CopyXmlNvMembersBackward(XmlNvMember* first, XmlNvMember* last, XmlNvMember* destination, std._Nonscalar_ptr_iterator_tag tag)
  {
    if (first != last)
    {
      do
      {
        last = (XmlNvMember*)((byte*)last - 84);
        destination = (XmlNvMember*)((byte*)destination - 84);
        AssignText((std.wstring*)destination, (std.wstring*)last);
        AssignText((std.wstring*)((byte*)destination + 28), (std.wstring*)((byte*)last + 28));
        AssignText((std.wstring*)((byte*)destination + 56), (std.wstring*)((byte*)last + 56));
      }
      while (last != first);
    }
    // The result is the start of the written range; two members copied to a destination ending at
    // D return D minus 168.
    return destination;
  }

  /// <summary>
  /// Same teardown as DestroyXmlNvMembers with a 100-byte stride, calling DestructXmlNv per
  /// attribute and freeing no storage.
  /// </summary>
  public static unsafe void DestroyXmlNvs(XmlAttribute* first, XmlAttribute* last, XmlNvAllocator* allocator, std._Nonscalar_ptr_iterator_tag tag)
  {
    if (first != last)
    {
      do
      {
        DestructXmlNv(first);
        first = (XmlAttribute*)((byte*)first + 100);
      }
      while (first != last);
    }
  }

  /// <summary>
  /// Returns the scalar tag, which marks plain pointers as copyable and fillable as raw memory.
  /// </summary>
  public static unsafe std._Scalar_ptr_iterator_tag StackElementPointerIteratorTag(StackElement** first, StackElement** last)
  {
    return default(std._Scalar_ptr_iterator_tag);
  }

  public static unsafe StackElement** MoveStackElements(StackElement** first, StackElement** last, StackElement** destination, StackElementPointerAllocator* allocator, std._Scalar_ptr_iterator_tag tag)
  {
    // The shift and multiply round the byte distance down to whole 4-byte pointers; three pointers
    // span 12 bytes and byteCount stays 12.
    uint byteCount = (uint)((((byte*)last - (byte*)first) >> 2) * 4);
    // memmove copes with overlapping ranges; the result is the end of the written destination,
    // here destination plus 12.
    return (StackElement**)((byte*)memmove((void*)destination, (void*)first, byteCount) + byteCount);
  }

  /// <summary>
  /// Writes the 4-byte value that value points at into count consecutive slots; count 3 fills 12
  /// bytes and count 0 writes nothing.
  /// </summary>
  public static unsafe void FillStackElements(StackElement** first, uint count, StackElement** value, StackElementPointerAllocator* allocator, std._Scalar_ptr_iterator_tag tag)
  {
    uint remaining;
    StackElement** cursor = first;
    if (0u < count)
    {
      remaining = count;
      do
      {
        *(int*)cursor = *(int*)value;
        cursor = (StackElement**)((byte*)cursor + 4);
        remaining = remaining - 1u;
      }
      while (remaining > 0u);
    }
  }

  public static unsafe void DestroyStackElements(StackElement** first, StackElement** last, StackElementPointerAllocator* allocator, std._Scalar_ptr_iterator_tag tag)
  {
  }

  /// <summary>
  /// The allocator argument is unused; construction goes to the null-checked, exception-guarded
  /// helper.
  /// </summary>
  public static unsafe void ConstructXmlNvMember(XmlNvMemberAllocator* allocator, XmlNvMember* target, XmlNvMember* value)
  {
    ConstructXmlNvMemberGuarded(target, value);
  }

  public static unsafe void DestroyXmlNvMemberAt(XmlNvMemberAllocator* allocator, XmlNvMember* target)
  {
    DestructXmlNvMember(target);
  }

  public static unsafe void ConstructXmlNv(XmlNvAllocator* allocator, XmlAttribute* target, XmlAttribute* value)
  {
    ConstructXmlNvGuarded(target, value);
  }

  public static unsafe void DestroyXmlNvAt(XmlNvAllocator* allocator, XmlAttribute* target)
  {
    DestructXmlNv(target);
  }

  public static unsafe std._Nonscalar_ptr_iterator_tag MemberIteratorTag(XmlNvMemberVector.const_iterator* iterator, XmlNvMember** destination)
  {
    return default(std._Nonscalar_ptr_iterator_tag);
  }

  public static unsafe std._Nonscalar_ptr_iterator_tag NvIteratorTag(XmlNvVector.const_iterator* iterator, XmlAttribute** destination)
  {
    return default(std._Nonscalar_ptr_iterator_tag);
  }

  /// <summary>
  /// Same 4-byte fill loop as FillStackElements, without the allocator and tag parameters.
  /// </summary>
  public static unsafe void FillStackElementsCopy(StackElement** first, uint count, StackElement** value)
  {
    if (0u < count)
    {
      uint remaining = count;
      do
      {
        *(int*)first = *(int*)value;
        first = (StackElement**)((byte*)first + 4);
        remaining = remaining - 1u;
      }
      while (remaining > 0u);
    }
  }

  /// <summary>
  /// A null target constructs nothing and counts as success. If CopyConstructXmlNvMember throws, the matching placement
  /// delete runs before the exception continues.
  /// </summary>
  public static unsafe void ConstructXmlNvMemberGuarded(XmlNvMember* target, XmlNvMember* value)
  {
    // storage keeps the original address so the placement delete in finally receives the same
    // pointer pair.
    XmlNvMember* storage = target;
    bool constructed = false;
    try
    {
      if (target != null)
      {
        CopyConstructXmlNvMember(target, value);
      }
      // Set only after construction returns normally, including the null-target case, so finally
      // can tell a throw from success.
      constructed = true;
    }
    finally
    {
      if (!constructed)
      {
        delete((void*)storage, (void*)target);
      }
    }
  }

  public static unsafe void DestroyXmlNvMember(XmlNvMember* target)
  {
    DestructXmlNvMember(target);
  }

  /// <summary>
  /// Follows ConstructXmlNvMemberGuarded for 100-byte attributes: a null target builds nothing, and
  /// a throw from CopyConstructXmlNv triggers the placement delete before propagating.
  /// </summary>
  public static unsafe void ConstructXmlNvGuarded(XmlAttribute* target, XmlAttribute* value)
  {
    XmlAttribute* storage = target;
    bool constructed = false;
    try
    {
      if (target != null)
      {
        CopyConstructXmlNv(target, value);
      }
      constructed = true;
    }
    finally
    {
      if (!constructed)
      {
        delete((void*)storage, (void*)target);
      }
    }
  }

  public static unsafe void DestroyXmlNv(XmlAttribute* target)
  {
    DestructXmlNv(target);
  }

  /// <summary>
  /// Always destructs target; bit 0 of flags decides whether the storage is also freed, so flags 1
  /// destroys and frees while flags 0 only destroys an object in memory owned elsewhere. Returns
  /// target either way.
  /// </summary>
  public static unsafe void* DeleteXmlNv(XmlAttribute* target, uint flags)
  {
    DestructXmlNv(target);
    if ((flags & 1u) != 0u)
    {
      delete((void*)target);
    }
    return (void*)target;
  }

  /// <summary>
  /// The definition holds a vector header whose first, last and end pointers sit at +4, +8 and +12.
  /// </summary>
  public static unsafe void ResetXmlNvDef(XmlAttributeDefinition* definition)
  {
    int* firstSlot = (int*)((byte*)definition + 4);
    uint first = (uint)*firstSlot;
    // With no storage nothing is destroyed or freed, but all three pointers are still zeroed
    // afterwards.
    if (first != 0u)
    {
      std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
      // Each live attribute in [first, last) is destroyed before its block is freed, with
      // definition itself passed as the allocator.
      DestroyXmlNvs((XmlAttribute*)first, (XmlAttribute*)*(int*)((byte*)definition + 8), (XmlNvAllocator*)definition, tag);
      delete((void*)*firstSlot);
    }
    *firstSlot = 0;
    *(int*)((byte*)definition + 8) = 0;
    *(int*)((byte*)definition + 12) = 0;
  }

  /// <summary>
  /// Stores the number of 28-byte entries at +36, then bumps the shared static counter DefinitionCounter. Returns
  /// true once DefinitionCounter exceeds the count. With 3 entries, true first comes when DefinitionCounter goes from 3 to 4.
  /// </summary>
  public static unsafe bool AdvanceDefinitionCounter(CXmlNvDefinitionFile* file)
  {
    int count;
    // The entry list's first and last pointers sit at +24 and +28; a difference of 84 bytes gives
    // count 3.
    uint first = (uint)*(int*)((byte*)file + 24);
    if (first == 0u)
      count = 0;
    else
      count = (*(int*)((byte*)file + 28) - (int)first) / 28;
    *(int*)((byte*)file + 36) = count;
    // DefinitionCounter is shared static state that this method only increments, so its value
    // carries across calls and across files.
    DefinitionCounter = DefinitionCounter + 1;
    return DefinitionCounter > *(int*)((byte*)file + 36);
  }

  public static unsafe void wstring2string(std.@string* dest, std.wstring* src)
  {
    // Sizes dest to the source length first, so every index written below already exists.
    ResizeText(dest, TextLength(src));
    uint index = 0u;
    if (0u < TextLength(src))
    {
      do
      {
        int character;
        // A code unit below 256 keeps its value as a signed byte, so 233 is stored as -23; a code
        // unit of 256 or more is replaced by 8224 cast to sbyte.
        if (*TextCharAt(src, index) < 256u)
          character = *TextCharAt(src, index);
        else
          character = 8224;
        *TextCharAt(dest, index) = (sbyte)character;
        index = index + 1u;
      }
      while (index < TextLength(src));
    }
  }

  public static unsafe void string2wstring(std.wstring* dest, std.@string* src)
  {
    // Resizes dest to the narrow string's length so each index written below is in range.
    ResizeText(dest, TextLength(src));
    uint index = 0u;
    if (0u < TextLength(src))
    {
      do
      {
        // Each char is read as a signed byte and widened through byte, so -23 becomes 233 rather
        // than a negative 16-bit value; no code page conversion takes place.
        sbyte* character = TextCharAt(src, index);
        *(short*)TextCharAt(dest, index) = (byte)(*character);
        index = index + 1u;
      }
      while (index < TextLength(src));
    }
  }

  /// <summary>
  /// Zeros the first, last and end pointers at +4, +8 and +12 without freeing anything, so it suits
  /// only raw or already emptied storage.
  /// </summary>
  public static unsafe WStringVector* InitializeBuffer(WStringVector* buffer)
  {
    *(int*)((byte*)buffer + 4) = 0;
    *(int*)((byte*)buffer + 8) = 0;
    *(int*)((byte*)buffer + 12) = 0;
    return buffer;
  }

  /// <summary>
  /// Destroys every text in [first, last), frees the block and zeroes the three pointers;
  /// ClearBuffer and FreeBuffer run the same steps.
  /// </summary>
  public static unsafe void ReleaseBuffer(WStringVector* buffer)
  {
    uint first = (uint)*(int*)((byte*)buffer + 4);
    if (first != 0u)
    {
      std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
      DestroyRangeWithAlloc((std.wstring*)first, (std.wstring*)*(int*)((byte*)buffer + 8), (WStringAllocator*)buffer, tag);
      delete((void*)*(int*)((byte*)buffer + 4));
    }
    *(int*)((byte*)buffer + 4) = 0;
    *(int*)((byte*)buffer + 8) = 0;
    *(int*)((byte*)buffer + 12) = 0;
  }

  /// <summary>
  /// First at 1000 and last at 1084 give (1084 - 1000) / 28 = 3 texts; no storage gives 0.
  /// </summary>
  public static unsafe uint BufferSize(WStringVector* buffer)
  {
    uint first = (uint)*(int*)((byte*)buffer + 4);
    int size;
    if (first == 0u)
      size = 0;
    else
      size = (*(int*)((byte*)buffer + 8) - (int)first) / 28;
    return (uint)size;
  }

  public static unsafe void ClearBuffer(WStringVector* buffer)
  {
    uint first = (uint)*(int*)((byte*)buffer + 4);
    if (first != 0u)
    {
      std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
      DestroyRangeWithAlloc((std.wstring*)first, (std.wstring*)*(int*)((byte*)buffer + 8), (WStringAllocator*)buffer, tag);
      delete((void*)*(int*)((byte*)buffer + 4));
    }
    *(int*)((byte*)buffer + 4) = 0;
    *(int*)((byte*)buffer + 8) = 0;
    *(int*)((byte*)buffer + 12) = 0;
  }

  /// <summary>
  /// The pointer is stored as null before the check, so the target is null even when a non-zero
  /// nullValue raises the error.
  /// </summary>
  public static unsafe _com_ptr_t* InitializeComPtr(_com_ptr_t* target, int nullValue)
  {
    *(int*)target = 0;
    if (nullValue != 0)
    {
      // E_POINTER
      _com_issue_error(-2147467261);
    }
    return target;
  }

  /// <summary>
  /// Counts slots up to end at +12 rather than last at +8, so a 56-byte block holding one text
  /// reports capacity 2 while its size is 1.
  /// </summary>
  public static unsafe uint BufferCapacity(WStringVector* buffer)
  {
    uint first = (uint)*(int*)((byte*)buffer + 4);
    int capacity;
    if (first == 0u)
      capacity = 0;
    else
      capacity = (*(int*)((byte*)buffer + 12) - (int)first) / 28;
    return (uint)capacity;
  }

  /// <summary>
  /// Copies the raw first pointer into the iterator; a buffer without storage yields a null
  /// iterator.
  /// </summary>
  public static unsafe WStringVector.iterator* BeginIterator(WStringVector* buffer, WStringVector.iterator* result)
  {
    *(int*)result = *(int*)((byte*)buffer + 4);
    return result;
  }

  public static unsafe WStringVector.iterator* EndIterator(WStringVector* buffer, WStringVector.iterator* result)
  {
    *(int*)result = *(int*)((byte*)buffer + 8);
    return result;
  }

  public static unsafe bool AllocateBuffer(WStringVector* buffer, uint capacity)
  {
    *(int*)((byte*)buffer + 4) = 0;
    *(int*)((byte*)buffer + 8) = 0;
    *(int*)((byte*)buffer + 12) = 0;
    // Zero capacity leaves all three pointers null and returns false without allocating.
    if (capacity == 0u)
      return false;
    // 153391689 × 28 = 4294967292, the largest byte count of 28-byte items that fits in 32 bits.
    // Larger requests go to ThrowWStringVectorTooLong instead of reaching the multiply.
    if (153391689u < capacity)
    {
      ThrowWStringVectorTooLong(buffer);
    }
    // Capacity 2 gives 56 bytes; first and last both point at the new block because nothing is
    // constructed yet, and end lies 56 bytes on.
    uint byteCount = capacity * 28u;
    int storage = (int)@new(byteCount);
    *(int*)((byte*)buffer + 4) = storage;
    *(int*)((byte*)buffer + 8) = storage;
    *(int*)((byte*)buffer + 12) = (int)byteCount + storage;
    return true;
  }

  public static unsafe void FreeBuffer(WStringVector* buffer)
  {
    uint first = (uint)*(int*)((byte*)buffer + 4);
    if (first != 0u)
    {
      std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
      DestroyRangeWithAlloc((std.wstring*)first, (std.wstring*)*(int*)((byte*)buffer + 8), (WStringAllocator*)buffer, tag);
      delete((void*)*(int*)((byte*)buffer + 4));
    }
    *(int*)((byte*)buffer + 4) = 0;
    *(int*)((byte*)buffer + 8) = 0;
    *(int*)((byte*)buffer + 12) = 0;
  }

  /// <summary>
  /// Constructs count copies of value starting at target, with buffer as the allocator, and returns
  /// the new end; count 2 returns target plus 56.
  /// </summary>
  public static unsafe std.wstring* FillBufferRange(WStringVector* buffer, std.wstring* target, uint count, std.wstring* value)
  {
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    UninitializedFillWStrings(target, count, value, (WStringAllocator*)buffer, tag);
    return (std.wstring*)((byte*)target + count * 28u);
  }

  public static unsafe WStringVectorStorage* CastWStringVectorStorage(WStringVectorStorage* target, WStringAllocator* allocator)
  {
    return target;
  }

  public static unsafe WStringAllocator* CastWStringAllocator(WStringAllocator* allocator)
  {
    return allocator;
  }

  public static unsafe std.wstring* DerefIteratorPtr(WStringVector.iterator* iterator)
  {
    return *(std.wstring**)iterator;
  }

  /// <summary>
  /// Returns the same limit AllocateBuffer checks before multiplying by 28.
  /// </summary>
  public static unsafe uint MaxBufferSize(WStringVector* buffer)
  {
    return 153391689u;
  }

  /// <summary>
  /// Only destroys the texts in [first, last); buffer serves as the allocator and none of its
  /// pointers change.
  /// </summary>
  public static unsafe void AssignBufferRange(WStringVector* buffer, std.wstring* first, std.wstring* last)
  {
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    DestroyRangeWithAlloc(first, last, (WStringAllocator*)buffer, tag);
  }

  public static unsafe WStringAllocator* CopyWStringAllocator(WStringAllocator* allocator, WStringAllocator* other)
  {
    return allocator;
  }

  /// <summary>
  /// count is ignored; the whole block is released in one call.
  /// </summary>
  public static unsafe void DeallocateBlock(WStringAllocator* allocator, std.wstring* block, uint count)
  {
    delete((void*)block);
  }

  /// <summary>
  /// Requests count times 28 bytes of raw memory, so 3 texts ask for 84 bytes; no text is
  /// constructed.
  /// </summary>
  public static unsafe std.wstring* AllocateBlock(WStringAllocator* allocator, uint count)
  {
    return (std.wstring*)@new(count * 28u);
  }

  public static unsafe WStringVector.iterator* SetIteratorPtr(WStringVector.iterator* iterator, std.wstring* target)
  {
    *(std.wstring**)iterator = target;
    return iterator;
  }

  /// <summary>
  /// offset counts texts, not bytes, so -1 moves the pointer back 28 bytes.
  /// </summary>
  public static unsafe WStringVector.iterator* OffsetWStringIterator(WStringVector.iterator* iterator, int offset)
  {
    *(int*)iterator = *(int*)iterator + offset * 28;
    return iterator;
  }

  public static unsafe std.wstring* IteratorPtrValue(WStringVector.const_iterator* iterator)
  {
    return *(std.wstring**)iterator;
  }

  public static unsafe uint MaxBlockCount(WStringAllocator* allocator)
  {
    return 153391689u;
  }

  public static unsafe WStringVector.const_iterator* SetConstIteratorPtr(WStringVector.const_iterator* iterator, std.wstring* target)
  {
    *(std.wstring**)iterator = target;
    return iterator;
  }

  /// <summary>
  /// Returns the signed number of texts from other to iterator; pointers 56 bytes apart give 2, or
  /// -2 with the arguments swapped.
  /// </summary>
  public static unsafe int WStringIteratorDistance(WStringVector.const_iterator* iterator, WStringVector.const_iterator* other)
  {
    return (*(int*)iterator - *(int*)other) / 28;
  }

  /// <summary>
  /// Constructs count copies of value in raw memory beginning at first.
  /// </summary>
  public static unsafe void FillBlock(std.wstring* first, uint count, std.wstring* value, WStringAllocator* allocator)
  {
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    UninitializedFillWStrings(first, count, value, allocator, tag);
  }

  public static unsafe void DestroyRange(std.wstring* first, std.wstring* last, WStringAllocator* allocator)
  {
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    DestroyRangeWithAlloc(first, last, allocator, tag);
  }

  /// <summary>
  /// Copy-constructs [first, last) into raw memory at target and returns the end of the built
  /// range; buffer acts as the allocator.
  /// </summary>
  public static unsafe std.wstring* InsertRangeAt(WStringVector* buffer, std.wstring* first, std.wstring* last, std.wstring* target)
  {
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    return UninitializedCopyWStrings(first, last, target, (WStringAllocator*)buffer, tag);
  }

  /// <summary>
  /// Assigns rather than constructs, so every slot in [first, last) must already hold a live text.
  /// </summary>
  public static unsafe void FillRangeWithValue(std.wstring* first, std.wstring* last, std.wstring* value)
  {
    if (first != last)
    {
      do
      {
        AssignText(first, value);
        first = (std.wstring*)((byte*)first + 28);
      }
      while (first != last);
    }
  }

  public static unsafe std.wstring* CopyRangeBackward(std.wstring* first, std.wstring* last, std.wstring* destination)
  {
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    return CopyRangeBackwardSteps(first, last, destination, tag);
  }

  public static unsafe std.wstring* AllocateBlockCount(uint count, std.wstring* hint)
  {
    return (std.wstring*)@new(count * 28u);
  }

  public static unsafe std._Nonscalar_ptr_iterator_tag BlockIteratorTag(std.wstring** first, std.wstring** last)
  {
    return default(std._Nonscalar_ptr_iterator_tag);
  }

  /// <summary>
  /// Calls DestroyText on each 28-byte text until first equals last; freeing the storage is left to
  /// the caller.
  /// </summary>
  public static unsafe void DestroyRangeWithAlloc(std.wstring* first, std.wstring* last, WStringAllocator* allocator, std._Nonscalar_ptr_iterator_tag tag)
  {
    if (first != last)
    {
      do
      {
        DestroyText(first);
        first = (std.wstring*)((byte*)first + 28);
      }
      while (first != last);
    }
  }

  public static unsafe std.wstring* MoveRangeWithAlloc(std.wstring* first, std.wstring* last, std.wstring* destination, WStringAllocator* allocator)
  {
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    return UninitializedCopyWStrings(first, last, destination, allocator, tag);
  }

  /// <summary>
  /// Goes from the back so a destination overlapping the source at higher addresses is read before
  /// being overwritten; one text copied to a range ending at D returns D minus 28.
  /// </summary>
  public static unsafe std.wstring* CopyRangeBackwardSteps(std.wstring* first, std.wstring* last, std.wstring* destination, std._Nonscalar_ptr_iterator_tag tag)
  {
    if (first != last)
    {
      do
      {
        last = (std.wstring*)((byte*)last - 28);
        destination = (std.wstring*)((byte*)destination - 28);
        AssignText(destination, last);
      }
      while (last != first);
    }
    return destination;
  }

  public static unsafe void ConstructBlock(WStringAllocator* allocator, std.wstring* target, std.wstring* value)
  {
    ConstructBlockGuarded(target, value);
  }

  public static unsafe void DestroyBlock(WStringAllocator* allocator, std.wstring* target)
  {
    DestroyText(target);
  }

  /// <summary>
  /// Same guarded pattern as the member and attribute versions, here for one text built by
  /// CopyConstructText.
  /// </summary>
  public static unsafe void ConstructBlockGuarded(std.wstring* target, std.wstring* value)
  {
    std.wstring* storage = target;
    bool constructed = false;
    try
    {
      if (target != null)
      {
        CopyConstructText(target, value);
      }
      constructed = true;
    }
    finally
    {
      if (!constructed)
      {
        delete((void*)storage, (void*)target);
      }
    }
  }

  public static unsafe void DestroyBlockPtr(std.wstring* target)
  {
    DestroyText(target);
  }

  /// <summary>
  /// Bit 0 of flags again decides whether the storage is freed after the text is destroyed.
  /// </summary>
  public static unsafe void* DeleteBlock(std.wstring* target, uint flags)
  {
    DestroyText(target);
    if ((flags & 1u) != 0u)
    {
      delete((void*)target);
    }
    return (void*)target;
  }

  /// <summary>
  /// Atomically adds one to the count at +48 and returns the new value, so two racing callers each
  /// see a distinct result.
  /// </summary>
  public static unsafe uint IncrementRefCount(XmlSaxAttributeReader* reader)
  {
    return (uint)InterlockedIncrement((int*)((byte*)reader + 48));
  }

  /// <summary>
  /// Frees the SAX stack embedded at +24; the reader itself stays allocated.
  /// </summary>
  public static unsafe void ReleaseSaxStack(XmlSaxAttributeReader* reader)
  {
    FreeSaxStack((SAXStack*)((byte*)reader + 24));
  }

  /// <summary>
  /// Attribute lists share the first, last and end layout at +4, +8 and +12 used by the text
  /// buffers.
  /// </summary>
  public static unsafe XmlNvVector* InitializeXmlNvVector(XmlNvVector* list)
  {
    *(int*)((byte*)list + 4) = 0;
    *(int*)((byte*)list + 8) = 0;
    *(int*)((byte*)list + 12) = 0;
    return list;
  }

  /// <summary>
  /// Divides the distance to the last slot at +8 by 100, so the result counts the attributes in use.
  /// </summary>
  public static unsafe uint XmlNvCount(XmlNvVector* list)
  {
    uint first = (uint)*(int*)((byte*)list + 4);
    int count;
    if (first == 0u)
      count = 0;
    else
      count = (*(int*)((byte*)list + 8) - (int)first) / 100;
    return (uint)count;
  }

  public static unsafe XmlNvVector.iterator* XmlNvVectorEnd(XmlNvVector* list, XmlNvVector.iterator* result)
  {
    *(int*)result = *(int*)((byte*)list + 8);
    return result;
  }

  /// <summary>
  /// Attributes are 100 bytes, so count 2 returns target plus 200 as the new end.
  /// </summary>
  public static unsafe XmlAttribute* FillXmlNvVectorRange(XmlNvVector* list, XmlAttribute* target, uint count, XmlAttribute* value)
  {
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    UninitializedFillXmlNvs(target, count, value, (XmlNvAllocator*)list, tag);
    return (XmlAttribute*)((byte*)target + count * 100u);
  }

  public static unsafe XmlNvAllocator* CastXmlNvAllocator(XmlNvAllocator* allocator)
  {
    return allocator;
  }

  public static unsafe XmlNvVector.iterator* XmlNvVectorBegin(XmlNvVector* list, XmlNvVector.iterator* result)
  {
    *(int*)result = *(int*)((byte*)list + 4);
    return result;
  }

  public static unsafe XmlNvVector.iterator* SetXmlNvIteratorPtr(XmlNvVector.iterator* iterator, XmlAttribute* target)
  {
    *(XmlAttribute**)iterator = target;
    return iterator;
  }

  /// <summary>
  /// Pointers 300 bytes apart give 3 attributes.
  /// </summary>
  public static unsafe int XmlNvIteratorDistance(XmlNvVector.const_iterator* iterator, XmlNvVector.const_iterator* other)
  {
    return (*(int*)iterator - *(int*)other) / 100;
  }

  /// <summary>
  /// offset counts attributes, so 2 moves the pointer 200 bytes.
  /// </summary>
  public static unsafe XmlNvVector.iterator* OffsetXmlNvIterator(XmlNvVector.iterator* iterator, int offset)
  {
    *(int*)iterator = *(int*)iterator + offset * 100;
    return iterator;
  }

  public static unsafe void FillXmlNvRangeWithValue(XmlAttribute* first, uint count, XmlAttribute* value, XmlNvAllocator* allocator)
  {
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    UninitializedFillXmlNvs(first, count, value, allocator, tag);
  }

  public static unsafe XmlAttribute* InsertXmlNvRange(XmlNvVector* list, XmlAttribute* first, XmlAttribute* last, XmlAttribute* target)
  {
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    return UninitializedCopyXmlNvs(first, last, target, (XmlNvAllocator*)list, tag);
  }

  /// <summary>
  /// The source field addresses are computed once; each step assigns the three texts and the member
  /// list at +84, then moves 100 bytes, so every target must be a live attribute.
  /// </summary>
  public static unsafe void FillXmlNvRange(XmlAttribute* first, XmlAttribute* last, XmlAttribute* value)
  {
    if (first != last)
    {
      XmlAttribute* valueSecond = (XmlAttribute*)((byte*)value + 28);
      XmlAttribute* valueThird = (XmlAttribute*)((byte*)value + 56);
      XmlAttribute* valueMembers = (XmlAttribute*)((byte*)value + 84);
      do
      {
        AssignText((std.wstring*)first, (std.wstring*)value);
        AssignText((std.wstring*)((byte*)first + 28), (std.wstring*)valueSecond);
        AssignText((std.wstring*)((byte*)first + 56), (std.wstring*)valueThird);
        AssignXmlNvMemberVector((XmlNvMemberVector*)((byte*)first + 84), (XmlNvMemberVector*)valueMembers);
        first = (XmlAttribute*)((byte*)first + 100);
      }
      while (first != last);
    }
  }

  public static unsafe XmlAttribute* CopyXmlNvsBackward(XmlAttribute* first, XmlAttribute* last, XmlAttribute* destination)
  {
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    return CopyXmlNvsBackwardSteps(first, last, destination, tag);
  }

  /// <summary>
  /// An attribute is three 28-byte texts followed by a member list at +84; all four are assigned in
  /// order and target is returned.
  /// </summary>
  public static unsafe XmlAttribute* AssignXmlNv(XmlAttribute* target, XmlAttribute* source)
  {
    AssignText((std.wstring*)target, (std.wstring*)source);
    AssignText((std.wstring*)((byte*)target + 28), (std.wstring*)((byte*)source + 28));
    AssignText((std.wstring*)((byte*)target + 56), (std.wstring*)((byte*)source + 56));
    AssignXmlNvMemberVector((XmlNvMemberVector*)((byte*)target + 84), (XmlNvMemberVector*)((byte*)source + 84));
    return target;
  }

  public static unsafe XmlNvMemberVector* AssignXmlNvMemberVector(XmlNvMemberVector* target, XmlNvMemberVector* source)
  {
    // Self-assignment is skipped, so the later destroy and free steps never run on the source's
    // own members.
    if (target != source)
    {
      uint sourceFirst = (uint)*(int*)((byte*)source + 4);
      int sourceLast = 0;
      int sourceCount = 0;
      if (sourceFirst != 0u)
      {
        sourceLast = *(int*)((byte*)source + 8);
        sourceCount = (sourceLast - (int)sourceFirst) / 84;
      }
      // An empty or unallocated source clears target, which frees its storage and nulls its
      // pointers.
      if (sourceCount == 0)
      {
        ClearXmlNvMemberVector(target);
      }
      else
      {
        uint targetFirst = (uint)*(int*)((byte*)target + 4);
        int targetSize;
        if (targetFirst == 0u)
          targetSize = 0;
        else
          targetSize = (*(int*)((byte*)target + 8) - (int)targetFirst) / 84;
        std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
        // Source fits in the live members: with 5 in target and 3 in source, 3 are assigned over,
        // the other 2 destroyed, and last set to first plus 252.
        if ((uint)sourceCount <= (uint)targetSize)
        {
          XmlNvMember* newLast = CopyXmlNvMembersSteps((XmlNvMember*)sourceFirst, (XmlNvMember*)sourceLast, (XmlNvMember*)targetFirst, tag);
          DestroyXmlNvMembers(newLast, (XmlNvMember*)*(int*)((byte*)target + 8), (XmlNvMemberAllocator*)target, tag);
          // The source count is read again before last is set from it.
          uint copiedFirst = (uint)*(int*)((byte*)source + 4);
          int copiedCount;
          if (copiedFirst == 0u)
            copiedCount = 0;
          else
            copiedCount = (*(int*)((byte*)source + 8) - (int)copiedFirst) / 84;
          *(int*)((byte*)target + 8) = copiedCount * 84 + *(int*)((byte*)target + 4);
        }
        else
        {
          int targetCapacity;
          if (targetFirst == 0u)
            targetCapacity = 0;
          else
            targetCapacity = (*(int*)((byte*)target + 12) - (int)targetFirst) / 84;
          // Source fits in the spare capacity without reallocating; target with 2 live members and
          // room for 4, taking 3 from source, gets 2 assigned and 1 constructed.
          if ((uint)sourceCount <= (uint)targetCapacity)
          {
            // The split point lies XmlNvMemberCount(target) members into the source. Members before it are
            // assigned over existing ones. The rest are copy-constructed in the unused tail
            // starting at the old last.
            XmlNvMember* middle = (XmlNvMember*)(XmlNvMemberCount(target) * 84u + sourceFirst);
            CopyXmlNvMembersSteps((XmlNvMember*)sourceFirst, middle, (XmlNvMember*)targetFirst, tag);
            *(int*)((byte*)target + 8) = (int)UninitializedCopyXmlNvMembers(middle, (XmlNvMember*)*(int*)((byte*)source + 8), (XmlNvMember*)*(int*)((byte*)target + 8), (XmlNvMemberAllocator*)target, tag);
          }
          else
          {
            // Neither size nor capacity suffices, so existing members are destroyed and their
            // block freed before new storage is requested.
            if (targetFirst != 0u)
            {
              DestroyXmlNvMembers((XmlNvMember*)targetFirst, (XmlNvMember*)*(int*)((byte*)target + 8), (XmlNvMemberAllocator*)target, tag);
              delete((void*)*(int*)((byte*)target + 4));
            }
            // Members are copied only when AllocateXmlNvMembers reports success.
            if (AllocateXmlNvMembers(target, XmlNvMemberCount(source)))
            {
              *(int*)((byte*)target + 8) = (int)UninitializedCopyXmlNvMembers((XmlNvMember*)*(int*)((byte*)source + 4), (XmlNvMember*)*(int*)((byte*)source + 8), (XmlNvMember*)*(int*)((byte*)target + 4), (XmlNvMemberAllocator*)target, tag);
            }
          }
        }
      }
    }
    return target;
  }

  /// <summary>
  /// Destroys every member, frees the block and nulls the three pointers; a list without storage
  /// only has its pointers zeroed.
  /// </summary>
  public static unsafe void ClearXmlNvMemberVector(XmlNvMemberVector* members)
  {
    uint first = (uint)*(int*)((byte*)members + 4);
    if (first != 0u)
    {
      std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
      DestroyXmlNvMembers((XmlNvMember*)first, (XmlNvMember*)*(int*)((byte*)members + 8), (XmlNvMemberAllocator*)members, tag);
      delete((void*)*(int*)((byte*)members + 4));
    }
    *(int*)((byte*)members + 4) = 0;
    *(int*)((byte*)members + 8) = 0;
    *(int*)((byte*)members + 12) = 0;
  }

  public static unsafe XmlAttribute* CopyXmlNvsUninitialized(XmlAttribute* first, XmlAttribute* last, XmlAttribute* destination, XmlNvAllocator* allocator)
  {
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    return UninitializedCopyXmlNvs(first, last, destination, allocator, tag);
  }

  /// <summary>
  /// Same backward walk as CopyXmlNvMembersBackward with a 100-byte step, assigning the member list
  /// at +84 through AssignXmlNvMemberVector.
  /// </summary>
  public static unsafe XmlAttribute* CopyXmlNvsBackwardSteps(XmlAttribute* first, XmlAttribute* last, XmlAttribute* destination, std._Nonscalar_ptr_iterator_tag tag)
  {
    if (first != last)
    {
      do
      {
        last = (XmlAttribute*)((byte*)last - 100);
        destination = (XmlAttribute*)((byte*)destination - 100);
        AssignText((std.wstring*)destination, (std.wstring*)last);
        AssignText((std.wstring*)((byte*)destination + 28), (std.wstring*)((byte*)last + 28));
        AssignText((std.wstring*)((byte*)destination + 56), (std.wstring*)((byte*)last + 56));
        AssignXmlNvMemberVector((XmlNvMemberVector*)((byte*)destination + 84), (XmlNvMemberVector*)((byte*)last + 84));
      }
      while (last != first);
    }
    return destination;
  }

  public static unsafe XmlNvMember* CopyXmlNvMembersForward(XmlNvMember* first, XmlNvMember* last, XmlNvMember* destination)
  {
    std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
    return CopyXmlNvMembersSteps(first, last, destination, tag);
  }

  /// <summary>
  /// Assigns three texts per member moving forward and returns the end of the written range; three
  /// members written at D return D plus 252. Forward order handles overlap only when destination
  /// lies below first.
  /// </summary>
  public static unsafe XmlNvMember* CopyXmlNvMembersSteps(XmlNvMember* first, XmlNvMember* last, XmlNvMember* destination, std._Nonscalar_ptr_iterator_tag tag)
  {
    if (first != last)
    {
      do
      {
        AssignText((std.wstring*)destination, (std.wstring*)first);
        AssignText((std.wstring*)((byte*)destination + 28), (std.wstring*)((byte*)first + 28));
        AssignText((std.wstring*)((byte*)destination + 56), (std.wstring*)((byte*)first + 56));
        destination = (XmlNvMember*)((byte*)destination + 84);
        first = (XmlNvMember*)((byte*)first + 84);
      }
      while (first != last);
    }
    return destination;
  }

  /// <summary>
  /// The type tag is written before allocating; a null source leaves 0 at +8 with no error, while a
  /// failed allocation for a non-null source raises the error.
  /// </summary>
  public static unsafe _variant_t* AssignVariantFromString(_variant_t* variant, ushort* source)
  {
    // VT_BSTR
    *(short*)variant = 8;
    int allocated = SysAllocString(source);
    *(int*)((byte*)variant + 8) = allocated;
    if (allocated == 0 && source != null)
    {
      // E_OUTOFMEMORY
      _com_issue_error(-2147024882);
    }
    return variant;
  }

  /// <summary>
  /// A negative HRESULT from VariantClear goes to _com_issue_error; zero or positive results return
  /// quietly.
  /// </summary>
  public static unsafe void ClearVariant(_variant_t* variant)
  {
    int result = VariantClear((tagVARIANT*)variant);
    if (result < 0)
    {
      _com_issue_error(result);
    }
  }

  public static unsafe std._Scalar_ptr_iterator_tag VariantIteratorTag(ushort* first, ushort* last)
  {
    return default(std._Scalar_ptr_iterator_tag);
  }

  /// <summary>
  /// Passes fixed flag and mask values to SetIosFlags and returns iosBase so calls can chain.
  /// </summary>
  public static unsafe std.ios_base* SetStreamBufferLimits(std.ios_base* iosBase)
  {
    SetIosFlags(iosBase, 2048, 3584);
    return iosBase;
  }

  /// <summary>
  /// A non-zero size with null text allocates a string of size characters with no content copied;
  /// otherwise text is converted by A2WBSTR. A null result with non-zero size raises the error on
  /// either path, and size 0 never throws.
  /// </summary>
  public static unsafe ATL.CComBSTR* AssignCComBstr(ATL.CComBSTR* bstr, int size, sbyte* text)
  {
    if (size != 0 && text == null)
    {
      int allocated = SysAllocStringLen(0, (uint)size);
      *(int*)bstr = allocated;
      if (allocated != 0)
        return bstr;
      // E_OUTOFMEMORY
      AtlThrow(-2147024882);
    }
    ushort* converted = A2WBSTR(text, size);
    *(ushort**)bstr = converted;
    if (converted == null && size != 0)
    {
      // E_OUTOFMEMORY
      AtlThrow(-2147024882);
    }
    return bstr;
  }

  /// <summary>
  /// Copies the item stored at +44 of the stack into item and returns it.
  /// </summary>
  public static unsafe SourceStackItem* InitializeSourceStackItem(XmlSourceStack* stack, SourceStackItem* item)
  {
    CopySourceStackItem(item, (SourceStackItem*)((byte*)stack + 44));
    return item;
  }

  /// <summary>
  /// Reads one byte at +136; any non-zero value counts as set.
  /// </summary>
  public static unsafe bool IsSourceFlagSet(CXmlSourceFile* file)
  {
    return *((byte*)file + 136) != 0;
  }

  /// <summary>
  /// The index at +132 runs from 0 up to the entry count inclusive. The step after that resets it
  /// to -1, passes the 28-byte entry list at +284 to ClearSourceEntries, and returns true.
  /// </summary>
  public static unsafe bool AdvanceSourceIndex(CXmlSourceFile* file)
  {
    uint count;
    CXmlSourceFile* entries = (CXmlSourceFile*)((byte*)file + 284);
    uint first = (uint)*(int*)((byte*)entries + 4);
    if (first == 0u)
      count = 0u;
    else
      count = (uint)((*(int*)((byte*)entries + 8) - (int)first) / 28);
    *(int*)((byte*)file + 132) = *(int*)((byte*)file + 132) + 1;
    // With 2 entries, successive calls move the index to 0, 1 and 2 and return false; the next
    // call reaches 3 and takes the reset path.
    if (*(int*)((byte*)file + 132) <= (int)count)
      return false;
    *(int*)((byte*)file + 132) = -1;
    ClearSourceEntries((SourceEntryVector*)entries);
    return true;
  }

  /// <summary>
  /// Yields -1 right after AdvanceSourceIndex resets the index.
  /// </summary>
  public static unsafe int SourceIndex(CXmlSourceFile* file)
  {
    return *(int*)((byte*)file + 132);
  }

  /// <summary>
  /// result must be raw storage, since it is copy-constructed from the string at +172 rather than
  /// assigned.
  /// </summary>
  public static unsafe std.@string* InitializeSourceString(CXmlSourceFile* file, std.@string* result)
  {
    CopyConstructText(result, (std.@string*)((byte*)file + 172));
    return result;
  }
}
