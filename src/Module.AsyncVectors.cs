internal partial class Module
{
    /// <summary>
    /// Forwards to UninitializedMovePacketRange with the vector reinterpreted as its own allocator,
    /// so the vector's first bytes must be usable as a PacketAllocator; the result is whatever that
    /// range move returns for the destination.
    /// </summary>
    public static unsafe CQMSL_Async_LogPacket* UninitializedMovePackets(PacketVector* this_, CQMSL_Async_LogPacket* _First, CQMSL_Async_LogPacket* _Last, CQMSL_Async_LogPacket* _Ptr)
    {
        var tag = default(std._Nonscalar_ptr_iterator_tag);
        return UninitializedMovePacketRange(_First, _Last, _Ptr, (PacketAllocator*)this_, tag);
    }

    /// <summary>
    /// Overwrites every existing packet in [_First, _Last) with *_Val through AssignPacket,
    /// stepping 8 bytes, which is the packet stride used throughout this file; an empty range does
    /// nothing.
    /// </summary>
    public static unsafe void FillPackets(CQMSL_Async_LogPacket* _First, CQMSL_Async_LogPacket* _Last, CQMSL_Async_LogPacket* _Val)
    {
        if (_First != _Last)
        {
            do
            {
                AssignPacket(_First, _Val);
                // Packets are 8-byte records, so a range of 3 packets spans 24 bytes and takes
                // three iterations here.
                _First = (CQMSL_Async_LogPacket*)((byte*)_First + 8);
            }
            while (_First != _Last);
        }
    }

    /// <summary>
    /// Chooses the non-scalar overload: packets are copied one assignment at a time rather than by
    /// a raw memory move.
    /// </summary>
    public static unsafe CQMSL_Async_LogPacket* CopyPacketsBackward(CQMSL_Async_LogPacket* _First, CQMSL_Async_LogPacket* _Last, CQMSL_Async_LogPacket* _Dest)
    {
        var tag = default(std._Nonscalar_ptr_iterator_tag);
        return CopyPacketsBackwardCore(_First, _Last, _Dest, tag);
    }

    /// <summary>
    /// Copies from a vector iterator range into raw storage at _Dest; the tag steers the call to
    /// the element-by-element core routine.
    /// </summary>
    public static unsafe CQMSL_Async_LogPacket* UninitializedCopyPackets(PacketVector.iterator _First, PacketVector.iterator _Last, CQMSL_Async_LogPacket* _Dest, PacketAllocator* _Al)
    {
        var tag = default(std._Nonscalar_ptr_iterator_tag);
        return UninitializedCopyPacketsCore(_First, _Last, _Dest, _Al, tag);
    }

    /// <summary>
    /// The returned tag holds no data; only its type matters, marking packet pointers as non-scalar
    /// so copies go through per-element assignment or construction.
    /// </summary>
    public static unsafe std._Nonscalar_ptr_iterator_tag GetPacketPointerCategory(CQMSL_Async_LogPacket** __unnamed000, CQMSL_Async_LogPacket** __unnamed001)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    public static unsafe CQMSL_Async_LogPacket* UninitializedMovePackets(CQMSL_Async_LogPacket* _First, CQMSL_Async_LogPacket* _Last, CQMSL_Async_LogPacket* _Dest, PacketAllocator* _Al)
    {
        var tag = default(std._Nonscalar_ptr_iterator_tag);
        return UninitializedMovePacketRange(_First, _Last, _Dest, _Al, tag);
    }

    /// <summary>
    /// Copies from the back: both cursors are decremented before each assignment, so overlapping
    /// ranges whose destination lies past the source are read before being overwritten.
    /// </summary>
    public static unsafe CQMSL_Async_LogPacket* CopyPacketsBackwardCore(CQMSL_Async_LogPacket* _First, CQMSL_Async_LogPacket* _Last, CQMSL_Async_LogPacket* _Dest, std._Nonscalar_ptr_iterator_tag __unnamed003)
    {
        if (_First != _Last)
        {
            do
            {
                // With _First=A, _Last=A+16 and _Dest=B+16, the first pass assigns B+8 from A+8,
                // the second assigns B from A, and B is returned.
                _Last = (CQMSL_Async_LogPacket*)((byte*)_Last - 8);
                _Dest = (CQMSL_Async_LogPacket*)((byte*)_Dest - 8);
                AssignPacket(_Dest, _Last);
            }
            while (_Last != _First);
        }
        // Returns the start of the filled destination range, not its end.
        return _Dest;
    }

    /// <summary>
    /// The allocator argument is not consulted; construction goes straight to ConstructPacket.
    /// </summary>
    public static unsafe void ConstructPacketInAllocator(PacketAllocator* this_, CQMSL_Async_LogPacket* _Ptr, CQMSL_Async_LogPacket* _Val)
    {
        ConstructPacket(_Ptr, _Val);
    }

    public static unsafe std._Nonscalar_ptr_iterator_tag GetPacketIteratorCategory(PacketVector.iterator* __unnamed000, CQMSL_Async_LogPacket** __unnamed001)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    /// <summary>
    /// A null target is skipped silently instead of being copy-constructed.
    /// </summary>
    public static unsafe void ConstructPacket(CQMSL_Async_LogPacket* _Ptr, CQMSL_Async_LogPacket* _Val)
    {
        if (_Ptr != null)
        {
            CopyConstructPacket(_Ptr, _Val);
        }
    }

    /// <summary>
    /// A packet iterator is one 32-bit word holding the element address, read back here as a
    /// pointer.
    /// </summary>
    public static unsafe CQMSL_Async_LogPacket* DereferencePacketIterator(PacketVector.iterator* this_)
    {
        return (CQMSL_Async_LogPacket*)((int*)this_)[0];
    }

    /// <summary>
    /// Advances by one 8-byte packet in place and returns the same iterator so calls can be
    /// chained.
    /// </summary>
    public static unsafe PacketVector.iterator* IncrementPacketIterator(PacketVector.iterator* this_)
    {
        ((int*)this_)[0] += 8;
        return this_;
    }

    /// <summary>
    /// Iterators compare by address only; two iterators over different vectors are never checked
    /// for that.
    /// </summary>
    public static unsafe bool PacketIteratorNotEqual(PacketVector.const_iterator* this_, PacketVector.const_iterator* _Right)
    {
        return ((int*)this_)[0] != ((int*)_Right)[0];
    }

    public static unsafe CQMSL_Async_LogPacket* DereferencePacketConstIterator(PacketVector.const_iterator* this_)
    {
        return (CQMSL_Async_LogPacket*)((int*)this_)[0];
    }

    public static unsafe bool PacketIteratorEqual(PacketVector.const_iterator* this_, PacketVector.const_iterator* _Right)
    {
        return ((int*)this_)[0] == ((int*)_Right)[0];
    }

    /// <summary>
    /// Only packets whose first byte is 16 can be accepted; any other lead byte returns false
    /// without touching the filter.
    /// </summary>
    public static unsafe bool IsLogPacketAccepted(CQMSL_Async_LogFilter* this_, int packetSize, byte* data)
    {
        bool result = false;
        // The 16-bit key at byte offset 6 of the packet is looked up in the filter's field table
        // at offset 4 of the filter object; a nonzero result means a match.
        if (*data == 16)
            result = FindFilterItem((FilterFields*)((byte*)this_ + 4), (ushort*)(data + 6)) != 0u;
        return result;
    }

    /// <summary>
    /// The buffer address lives in the second 32-bit word of the packet; freeing it and zeroing the
    /// slot makes a second call a no-op.
    /// </summary>
    public static unsafe void ReleasePacket(CQMSL_Async_LogPacket* this_)
    {
        uint buffer = (uint)((int*)this_)[1];
        if (buffer != 0u)
        {
            FreeBuffer(buffer);
            ((int*)this_)[1] = 0;
        }
    }

    /// <summary>
    /// Returns null when the packet has no buffer, otherwise the address 12 bytes past the buffer
    /// start, e.g. buffer 0x2000 gives data at 0x200C.
    /// </summary>
    public static unsafe byte* GetPacketData(CQMSL_Async_LogPacket* this_)
    {
        int data = 0;
        uint buffer = (uint)((int*)this_)[1];
        if (buffer != 0u)
            data = (int)buffer + 12;
        return (byte*)data;
    }

    public static unsafe std._Scalar_ptr_iterator_tag GetUintPointerCategory(uint* __unnamed000, uint* __unnamed001)
    {
        return default(std._Scalar_ptr_iterator_tag);
    }

    /// <summary>
    /// Sets bit 2048 within the mask 3584, so the other bits of that mask are cleared before it is
    /// set and only this one base bit stays on; returns the stream so calls can be chained.
    /// </summary>
    public static unsafe std.ios_base* Hex(std.ios_base* _Iosbase)
    {
        SetIosFlags(_Iosbase, 2048, 3584);
        return _Iosbase;
    }

    /// <summary>
    /// The message's name string sits at offset 0, so the message pointer is itself the string
    /// pointer.
    /// </summary>
    public static unsafe std.@string* GetMessageName(CQMSL_Async_Message* this_)
    {
        return (std.@string*)this_;
    }

    /// <summary>
    /// The second string starts at byte 28 of the 80-byte message record; type, timestamp, level
    /// and id follow at 56, 64, 72 and 76.
    /// </summary>
    public static unsafe std.@string* GetMessageText(CQMSL_Async_Message* this_)
    {
        return (std.@string*)((byte*)this_ + 28);
    }

    public static unsafe ushort GetMessageType(CQMSL_Async_Message* this_)
    {
        return *(ushort*)((byte*)this_ + 56);
    }

    public static unsafe ulong GetMessageTimestamp(CQMSL_Async_Message* this_)
    {
        // The 64-bit timestamp is stored signed and reinterpreted as unsigned without range
        // checks.
        return (ulong)(*(long*)((byte*)this_ + 64));
    }

    public static unsafe ushort GetMessageLevel(CQMSL_Async_Message* this_)
    {
        return *(ushort*)((byte*)this_ + 72);
    }

    public static unsafe uint GetMessageId(CQMSL_Async_Message* this_)
    {
        return (uint)(*(int*)((byte*)this_ + 76));
    }

    /// <summary>
    /// Words 1, 2 and 3 hold the first, last and end-of-storage pointers; all three null is the
    /// empty state that the size and capacity functions treat as zero.
    /// </summary>
    public static unsafe UintVector* InitUintVector(UintVector* this_)
    {
        ((int*)this_)[1] = 0;
        ((int*)this_)[2] = 0;
        ((int*)this_)[3] = 0;
        return this_;
    }

    /// <summary>
    /// Frees the storage if any, then nulls all three pointers so a later size query yields 0 and a
    /// repeated tidy does not free twice.
    /// </summary>
    public static unsafe void TidyUintVector(UintVector* this_)
    {
        uint buffer = (uint)((int*)this_)[1];
        if (buffer != 0u)
            @delete((void*)buffer);
        ((int*)this_)[1] = 0;
        ((int*)this_)[2] = 0;
        ((int*)this_)[3] = 0;
    }

    /// <summary>
    /// Size is the byte distance from first to last shifted right by 2, e.g. first=0x1000,
    /// last=0x100C gives 12&gt;&gt;2 = 3 elements.
    /// </summary>
    public static unsafe uint UintVectorSize(UintVector* this_)
    {
        uint buffer = (uint)((int*)this_)[1];
        int count;
        if (buffer == 0u)
            count = 0;
        else
            count = (((int*)this_)[2] - (int)buffer) >> 2;
        return (uint)count;
    }

    /// <summary>
    /// Capacity uses the end-of-storage pointer in word 3 instead of the last pointer in word 2.
    /// </summary>
    public static unsafe uint UintVectorCapacity(UintVector* this_)
    {
        uint buffer = (uint)((int*)this_)[1];
        int count;
        if (buffer == 0u)
            count = 0;
        else
            count = (((int*)this_)[3] - (int)buffer) >> 2;
        return (uint)count;
    }

    public static unsafe UintVector.const_iterator* UintVectorBegin(UintVector* this_, UintVector.const_iterator* _Result)
    {
        *(int*)_Result = ((int*)this_)[1];
        return _Result;
    }

    public static unsafe UintVector.iterator* UintVectorEnd(UintVector* this_, UintVector.iterator* _Result)
    {
        *(int*)_Result = ((int*)this_)[2];
        return _Result;
    }

    /// <summary>
    /// Resets the vector to empty before anything else, so a zero-capacity request returns false
    /// with all pointers null and no memory allocated.
    /// </summary>
    public static unsafe bool AllocateUintVector(UintVector* this_, uint _Capacity)
    {
        ((int*)this_)[1] = 0;
        ((int*)this_)[2] = 0;
        ((int*)this_)[3] = 0;
        if (_Capacity == 0u)
            return false;
        // 1073741823 is the largest count whose byte size (count*4) still fits in 32 bits; larger
        // requests go to ThrowUintVectorTooLong.
        if (1073741823u < _Capacity)
            ThrowUintVectorTooLong(this_);
        uint byteCount = _Capacity * 4u;
        // For a capacity of 5 this requests 20 bytes; first and last both start at the buffer, and
        // end is buffer+20.
        int buffer = (int)@new(byteCount);
        ((int*)this_)[1] = buffer;
        ((int*)this_)[2] = buffer;
        ((int*)this_)[3] = (int)byteCount + buffer;
        return true;
    }

    /// <summary>
    /// Same release-and-null sequence as TidyUintVector.
    /// </summary>
    public static unsafe void DestroyUintVector(UintVector* this_)
    {
        uint buffer = (uint)((int*)this_)[1];
        if (buffer != 0u)
            @delete((void*)buffer);
        ((int*)this_)[1] = 0;
        ((int*)this_)[2] = 0;
        ((int*)this_)[3] = 0;
    }

    /// <summary>
    /// Fills _Count elements from *_Val and returns the address just past them, e.g. 4 elements
    /// from 0x3000 returns 0x3010.
    /// </summary>
    public static unsafe uint* UninitializedFillUints(UintVector* this_, uint* _Ptr, uint _Count, uint* _Val)
    {
        var tag = default(std._Scalar_ptr_iterator_tag);
        FillUintsCore(_Ptr, _Count, _Val, (UintAllocator*)this_, tag);
        return (uint*)((byte*)_Ptr + _Count * 4u);
    }

    public static unsafe UintAllocatorBase* InitUintAllocatorBase(UintAllocatorBase* this_, UintAllocator* _Al)
    {
        return this_;
    }

    public static unsafe UintAllocator* InitUintAllocator(UintAllocator* this_)
    {
        return this_;
    }

    public static unsafe uint* UintConstIteratorPointer(UintVector.const_iterator* this_)
    {
        return (uint*)((int*)this_)[0];
    }

    public static unsafe UintVector.iterator* UintVectorBegin(UintVector* this_, UintVector.iterator* _Result)
    {
        *(int*)_Result = ((int*)this_)[1];
        return _Result;
    }

    public static unsafe uint UintVectorMaxSize(UintVector* this_)
    {
        return 1073741823u;
    }

    /// <summary>
    /// uint elements need no destructor work, so destroying a range leaves its memory untouched.
    /// </summary>
    public static unsafe void DestroyUints(UintVector* this_, uint* _First, uint* _Last)
    {
    }

    public static unsafe UintAllocator* InitUintAllocator(UintAllocator* this_, UintAllocator* __unnamed000)
    {
        return this_;
    }

    public static unsafe void DeallocateUints(UintAllocator* this_, uint* _Ptr, uint __unnamed001)
    {
        @delete(_Ptr);
    }

    public static unsafe uint* AllocateUints(UintAllocator* this_, uint _Count)
    {
        // The count is shifted left by 2 to get bytes without an overflow check; callers stay
        // below 1073741823 to keep the product in range.
        return (uint*)@new(_Count << 2);
    }

    public static unsafe UintVector.const_iterator* InitUintConstIterator(UintVector.const_iterator* this_, uint* _Ptr)
    {
        ((int*)this_)[0] = (int)_Ptr;
        return this_;
    }

    /// <summary>
    /// Offsets are element counts and are scaled to bytes, so _Off = -2 moves back 8 bytes.
    /// </summary>
    public static unsafe UintVector.const_iterator* AdvanceUintConstIterator(UintVector.const_iterator* this_, int _Off)
    {
        ((int*)this_)[0] += _Off << 2;
        return this_;
    }

    public static unsafe UintVector.iterator* InitUintIterator(UintVector.iterator* this_, uint* _Ptr)
    {
        ((int*)this_)[0] = (int)_Ptr;
        return this_;
    }

    public static unsafe uint UintAllocatorMaxSize(UintAllocator* this_)
    {
        return 1073741823u;
    }

    /// <summary>
    /// Returns the signed element distance this minus _Right, e.g. 0x1010 minus 0x1000 gives 4.
    /// </summary>
    public static unsafe int UintIteratorDistance(UintVector.const_iterator* this_, UintVector.const_iterator* _Right)
    {
        return (((int*)this_)[0] - ((int*)_Right)[0]) >> 2;
    }

    public static unsafe UintVector.iterator* AdvanceUintIterator(UintVector.iterator* this_, int _Off)
    {
        ((int*)this_)[0] += _Off << 2;
        return this_;
    }

    public static unsafe void UninitializedFillUintCount(uint* _First, uint _Count, uint* _Val, UintAllocator* _Al)
    {
        var tag = default(std._Scalar_ptr_iterator_tag);
        FillUintsCore(_First, _Count, _Val, _Al, tag);
    }

    public static unsafe void DestroyUintRange(uint* _First, uint* _Last, UintAllocator* _Al)
    {
    }

    public static unsafe uint* UninitializedCopyUintsToVector(UintVector* this_, uint* _First, uint* _Last, uint* _Ptr)
    {
        var tag = default(std._Scalar_ptr_iterator_tag);
        return UninitializedCopyUintsCore(_First, _Last, _Ptr, (UintAllocator*)this_, tag);
    }

    /// <summary>
    /// Assigns *_Val to each element of [_First, _Last); *_Val is reread on every step.
    /// </summary>
    public static unsafe void FillUints(uint* _First, uint* _Last, uint* _Val)
    {
        if (_First != _Last)
        {
            do
            {
                *_First = *_Val;
                ++_First;
            }
            while (_First != _Last);
        }
    }

    public static unsafe uint* CopyUintsBackward(uint* _First, uint* _Last, uint* _Dest)
    {
        var tag = default(std._Scalar_ptr_iterator_tag);
        return CopyUintsBackwardCore(_First, _Last, _Dest, tag);
    }

    public static unsafe uint* AllocateUintBuffer(uint _Count, uint* __unnamed001)
    {
        return (uint*)@new(_Count << 2);
    }

    /// <summary>
    /// Writes exactly _Count copies starting at _First; a count of 0 writes nothing, and the
    /// allocator and tag arguments are not used.
    /// </summary>
    public static unsafe void FillUintsCore(uint* _First, uint _Count, uint* _Val, UintAllocator* __unnamed003, std._Scalar_ptr_iterator_tag __unnamed004)
    {
        uint* target = _First;
        if (0u < _Count)
        {
            uint remaining = _Count;
            do
            {
                *target = *_Val;
                ++target;
                --remaining;
            }
            while (remaining > 0u);
        }
    }

    public static unsafe void DestroyUintRange(uint* _First, uint* _Last, UintAllocator* _Al, std._Scalar_ptr_iterator_tag __unnamed003)
    {
    }

    public static unsafe uint* UninitializedCopyUints(uint* _First, uint* _Last, uint* _Dest, UintAllocator* _Al)
    {
        var tag = default(std._Scalar_ptr_iterator_tag);
        return UninitializedCopyUintsCore(_First, _Last, _Dest, _Al, tag);
    }

    /// <summary>
    /// Moves the whole block with memmove, which copes with overlap, placing it so it ends at
    /// _Dest; 3 elements move 12 bytes to _Dest-12, and that start address is returned.
    /// </summary>
    public static unsafe uint* CopyUintsBackwardCore(uint* _First, uint* _Last, uint* _Dest, std._Scalar_ptr_iterator_tag __unnamed003)
    {
        uint byteCount = (uint)((_Last - _First) * 4);
        return (uint*)memmove((byte*)_Dest - byteCount, _First, byteCount);
    }

    public static unsafe void FillUintCount(uint* _First, uint _Count, uint* _Val)
    {
        if (0u < _Count)
        {
            uint remaining = _Count;
            do
            {
                *_First = *_Val;
                ++_First;
                --remaining;
            }
            while (remaining > 0u);
        }
    }

    /// <summary>
    /// Uses memmove for the copy and returns the address just past the copied block, e.g. 2
    /// elements to 0x4000 returns 0x4008.
    /// </summary>
    public static unsafe uint* UninitializedCopyUintsCore(uint* _First, uint* _Last, uint* _Dest, UintAllocator* __unnamed003, std._Scalar_ptr_iterator_tag __unnamed004)
    {
        uint byteCount = (uint)((_Last - _First) * 4);
        return (uint*)((byte*)memmove(_Dest, _First, byteCount) + byteCount);
    }

    /// <summary>
    /// The collector's critical section at offset 4 guards the message list at offset 60, so
    /// clearing happens entirely inside the lock.
    /// </summary>
    public static unsafe void ClearMessages(CQMSL_Async_MessageCollector* this_)
    {
        var lockSection = (_RTL_CRITICAL_SECTION*)((byte*)this_ + 4);
        EnterCriticalSection(lockSection);
        ClearMessageList((MessageList*)((byte*)this_ + 60));
        LeaveCriticalSection(lockSection);
    }

    public static unsafe int GetMessageCount(CQMSL_Async_MessageCollector* this_)
    {
        var lockSection = (_RTL_CRITICAL_SECTION*)((byte*)this_ + 4);
        EnterCriticalSection(lockSection);
        // Offset 68 is the size word of the list at offset 60 (its third word), read under the
        // same lock so the count is not taken mid-update.
        int count = *(int*)((byte*)this_ + 68);
        LeaveCriticalSection(lockSection);
        return count;
    }

    /// <summary>
    /// Both strings are assigned through AssignText and the four scalar fields are copied directly;
    /// bytes between the fields are not touched.
    /// </summary>
    public static unsafe CQMSL_Async_Message* AssignMessage(CQMSL_Async_Message* this_, CQMSL_Async_Message* _Right)
    {
        AssignText((std.@string*)this_, (std.@string*)_Right);
        AssignText((std.@string*)((byte*)this_ + 28), (std.@string*)((byte*)_Right + 28));
        *(ushort*)((byte*)this_ + 56) = *(ushort*)((byte*)_Right + 56);
        *(long*)((byte*)this_ + 64) = *(long*)((byte*)_Right + 64);
        *(ushort*)((byte*)this_ + 72) = *(ushort*)((byte*)_Right + 72);
        *(int*)((byte*)this_ + 76) = *(int*)((byte*)_Right + 76);
        return this_;
    }

    /// <summary>
    /// The list's second word points at its head sentinel node, which serves as the end position.
    /// </summary>
    public static unsafe MessageList.const_iterator* MessageListEnd(MessageList* this_, MessageList.const_iterator* _Result)
    {
        *(int*)_Result = ((int*)this_)[1];
        return _Result;
    }

    /// <summary>
    /// The size is kept as a stored count in the third word instead of being computed by walking
    /// nodes.
    /// </summary>
    public static unsafe uint MessageListSize(MessageList* this_)
    {
        return (uint)((int*)this_)[2];
    }

    public static unsafe MessageVector.iterator* MessageVectorBegin(MessageVector* this_, MessageVector.iterator* _Result)
    {
        *(int*)_Result = ((int*)this_)[1];
        return _Result;
    }

    /// <summary>
    /// A node begins with its next link at offset 0 and its previous link at offset 4; these return
    /// the address of the link so callers can overwrite it.
    /// </summary>
    public static unsafe std.MessageListTypes._Node** NextNode(std.MessageListTypes._Node* _Pnode)
    {
        return (std.MessageListTypes._Node**)_Pnode;
    }

    public static unsafe std.MessageListTypes._Node** PrevNode(std.MessageListTypes._Node* _Pnode)
    {
        return (std.MessageListTypes._Node**)((byte*)_Pnode + 4);
    }

    public static unsafe MessageList.iterator* MessageListEnd(MessageList* this_, MessageList.iterator* _Result)
    {
        *(int*)_Result = ((int*)this_)[1];
        return _Result;
    }

    public static unsafe void DeallocateNodes(NodeAllocator* this_, std.MessageListTypes._Node* _Ptr, uint __unnamed001)
    {
        @delete(_Ptr);
    }

    /// <summary>
    /// The allocator argument is unused; the node is destroyed in place and its memory is not
    /// freed.
    /// </summary>
    public static unsafe void DestroyNodeWithAllocator(NodeAllocator* this_, std.MessageListTypes._Node* _Ptr)
    {
        DestructNode(_Ptr);
    }

    public static unsafe MessageList.const_iterator* InitMessageConstIterator(MessageList.const_iterator* this_, std.MessageListTypes._Node* _Pnode)
    {
        ((int*)this_)[0] = (int)_Pnode;
        return this_;
    }

    /// <summary>
    /// The message payload sits 8 bytes into a list node, after the two link words.
    /// </summary>
    public static unsafe CQMSL_Async_Message* DereferenceMessageConstIterator(MessageList.const_iterator* this_)
    {
        return (CQMSL_Async_Message*)(((int*)this_)[0] + 8);
    }

    public static unsafe MessageVector.iterator* InitMessageVectorIterator(MessageVector.iterator* this_, CQMSL_Async_Message* _Ptr)
    {
        ((int*)this_)[0] = (int)_Ptr;
        return this_;
    }

    public static unsafe CQMSL_Async_Message* NodeValue(std.MessageListTypes._Node* _Pnode)
    {
        return (CQMSL_Async_Message*)((byte*)_Pnode + 8);
    }

    public static unsafe MessageVector.iterator* MessageVectorEnd(MessageVector* this_, MessageVector.iterator* _Result)
    {
        *(int*)_Result = ((int*)this_)[2];
        return _Result;
    }

    /// <summary>
    /// Size divides the byte span by the 80-byte message stride, e.g. a span of 160 bytes gives 2
    /// messages.
    /// </summary>
    public static unsafe uint MessageVectorSize(MessageVector* this_)
    {
        uint buffer = (uint)((int*)this_)[1];
        int count;
        if (buffer == 0u)
            count = 0;
        else
            count = (((int*)this_)[2] - (int)buffer) / 80;
        return (uint)count;
    }

    public static unsafe std.MessageListTypes._Node* MessageConstIteratorNode(MessageList.const_iterator* this_)
    {
        return (std.MessageListTypes._Node*)((int*)this_)[0];
    }

    public static unsafe MessageVector.const_iterator* InitMessageVectorConstIterator(MessageVector.const_iterator* this_, CQMSL_Async_Message* _Ptr)
    {
        ((int*)this_)[0] = (int)_Ptr;
        return this_;
    }

    public static unsafe MessageList.iterator* InitMessageIterator(MessageList.iterator* this_, std.MessageListTypes._Node* _Pnode)
    {
        ((int*)this_)[0] = (int)_Pnode;
        return this_;
    }

    /// <summary>
    /// 53687091 is the largest count whose byte size at 80 bytes per message still fits in 32 bits.
    /// </summary>
    public static unsafe uint MessageListMaxSize(MessageList* this_)
    {
        return 53687091u;
    }

    public static unsafe void DeallocateMessages(MessageAllocator* this_, CQMSL_Async_Message* _Ptr, uint __unnamed001)
    {
        @delete(_Ptr);
    }

    public static unsafe CQMSL_Async_Message* AllocateMessages(MessageAllocator* this_, uint _Count)
    {
        return (CQMSL_Async_Message*)@new(_Count * 80u);
    }

    /// <summary>
    /// A node is 88 bytes: 8 bytes of links followed by the 80-byte message.
    /// </summary>
    public static unsafe std.MessageListTypes._Node* AllocateNodes(NodeAllocator* this_, uint _Count)
    {
        return (std.MessageListTypes._Node*)@new(_Count * 88u);
    }

    public static unsafe uint MessageVectorCapacity(MessageVector* this_)
    {
        uint buffer = (uint)((int*)this_)[1];
        int count;
        if (buffer == 0u)
            count = 0;
        else
            count = (((int*)this_)[3] - (int)buffer) / 80;
        return (uint)count;
    }

    public static unsafe uint MessageVectorMaxSize(MessageVector* this_)
    {
        return 53687091u;
    }

    /// <summary>
    /// Runs the message destructor over the range without freeing the underlying storage.
    /// </summary>
    public static unsafe void DestroyMessagesInVector(MessageVector* this_, CQMSL_Async_Message* _First, CQMSL_Async_Message* _Last)
    {
        var tag = default(std._Nonscalar_ptr_iterator_tag);
        DestroyMessages(_First, _Last, (MessageAllocator*)this_, tag);
    }

    /// <summary>
    /// Copy-constructs _Count messages from *_Val at _Ptr and returns _Ptr + _Count*80, the first
    /// unfilled slot.
    /// </summary>
    public static unsafe CQMSL_Async_Message* UninitializedFillMessagesInVector(MessageVector* this_, CQMSL_Async_Message* _Ptr, uint _Count, CQMSL_Async_Message* _Val)
    {
        var tag = default(std._Nonscalar_ptr_iterator_tag);
        FillMessagesCore(_Ptr, _Count, _Val, (MessageAllocator*)this_, tag);
        return (CQMSL_Async_Message*)((byte*)_Ptr + _Count * 80u);
    }

    /// <summary>
    /// _Off counts messages, so an offset of 3 moves the iterator 240 bytes.
    /// </summary>
    public static unsafe MessageVector.iterator* AdvanceMessageIterator(MessageVector.iterator* this_, int _Off)
    {
        ((int*)this_)[0] += _Off * 80;
        return this_;
    }

    public static unsafe bool MessageVectorIteratorNotEqual(MessageVector.const_iterator* this_, MessageVector.const_iterator* _Right)
    {
        return ((int*)this_)[0] != ((int*)_Right)[0];
    }

    /// <summary>
    /// The links are stored before the payload is copy-constructed into the node at offset 8; the
    /// message data is copied, not shared, with _Myvalarg.
    /// </summary>
    public static unsafe std.MessageListTypes._Node* InitNode(std.MessageListTypes._Node* this_, std.MessageListTypes._Node* _Nextarg, std.MessageListTypes._Node* _Prevarg, CQMSL_Async_Message* _Myvalarg)
    {
        ((int*)this_)[0] = (int)_Nextarg;
        ((int*)this_)[1] = (int)_Prevarg;
        CopyConstructMessage((CQMSL_Async_Message*)((byte*)this_ + 8), _Myvalarg);
        return this_;
    }

    public static unsafe uint MessageAllocatorMaxSize(MessageAllocator* this_)
    {
        return 53687091u;
    }

    public static unsafe bool MessageVectorIteratorEqual(MessageVector.const_iterator* this_, MessageVector.const_iterator* _Right)
    {
        return ((int*)this_)[0] == ((int*)_Right)[0];
    }

    /// <summary>
    /// The copy is done by CopyListToVectorCore, which is given this iterator to write its result
    /// into; this iterator is returned so calls can chain.
    /// </summary>
    public static unsafe MessageVector.iterator* CopyListToVector(MessageVector.iterator* this_, MessageList.const_iterator _First, MessageList.const_iterator _Last, MessageVector.iterator _Dest)
    {
        var tag = default(std._Nonscalar_ptr_iterator_tag);
        CopyListToVectorCore(this_, _First, _Last, _Dest, tag);
        return this_;
    }

    public static unsafe void DestroyNode(std.MessageListTypes._Node* _Ptr)
    {
        DestructNode(_Ptr);
    }

    public static unsafe CQMSL_Async_Message* CopyMessages(CQMSL_Async_Message* _First, CQMSL_Async_Message* _Last, CQMSL_Async_Message* _Dest)
    {
        var tag = default(std._Nonscalar_ptr_iterator_tag);
        return CopyMessagesCore(_First, _Last, _Dest, tag);
    }

    public static unsafe CQMSL_Async_Message* UninitializedCopyMessagesInVector(MessageVector* this_, CQMSL_Async_Message* _First, CQMSL_Async_Message* _Last, CQMSL_Async_Message* _Ptr)
    {
        var tag = default(std._Nonscalar_ptr_iterator_tag);
        return UninitializedCopyMessagesCore(_First, _Last, _Ptr, (MessageAllocator*)this_, tag);
    }

    /// <summary>
    /// The source field addresses are computed once before the loop because *_Val stays the same
    /// for every target message.
    /// </summary>
    public static unsafe void FillMessages(CQMSL_Async_Message* _First, CQMSL_Async_Message* _Last, CQMSL_Async_Message* _Val)
    {
        if (_First != _Last)
        {
            byte* textSource = (byte*)_Val + 28;
            byte* typeSource = (byte*)_Val + 56;
            byte* timeSource = (byte*)_Val + 64;
            byte* levelSource = (byte*)_Val + 72;
            byte* idSource = (byte*)_Val + 76;
            do
            {
                // Each target receives both strings and all four scalar fields, matching
                // AssignMessage; an empty range skips all work.
                AssignText((std.@string*)_First, (std.@string*)_Val);
                AssignText((std.@string*)((byte*)_First + 28), (std.@string*)textSource);
                *(ushort*)((byte*)_First + 56) = *(ushort*)typeSource;
                *(long*)((byte*)_First + 64) = *(long*)timeSource;
                *(ushort*)((byte*)_First + 72) = *(ushort*)levelSource;
                *(int*)((byte*)_First + 76) = *(int*)idSource;
                _First = (CQMSL_Async_Message*)((byte*)_First + 80);
            }
            while (_First != _Last);
        }
    }

    public static unsafe CQMSL_Async_Message* CopyMessagesBackward(CQMSL_Async_Message* _First, CQMSL_Async_Message* _Last, CQMSL_Async_Message* _Dest)
    {
        var tag = default(std._Nonscalar_ptr_iterator_tag);
        return CopyMessagesBackwardCore(_First, _Last, _Dest, tag);
    }

    public static unsafe CQMSL_Async_Message* AllocateMessageBuffer(uint _Count, CQMSL_Async_Message* __unnamed001)
    {
        return (CQMSL_Async_Message*)@new(_Count * 80u);
    }

    public static unsafe std.MessageListTypes._Node* AllocateNodeBuffer(uint _Count, std.MessageListTypes._Node* __unnamed001)
    {
        return (std.MessageListTypes._Node*)@new(_Count * 88u);
    }

    public static unsafe void DestroyMessages(CQMSL_Async_Message* _First, CQMSL_Async_Message* _Last, MessageAllocator* _Al)
    {
        var tag = default(std._Nonscalar_ptr_iterator_tag);
        DestroyMessages(_First, _Last, _Al, tag);
    }

    public static unsafe void UninitializedFillMessages(CQMSL_Async_Message* _First, uint _Count, CQMSL_Async_Message* _Val, MessageAllocator* _Al)
    {
        var tag = default(std._Nonscalar_ptr_iterator_tag);
        FillMessagesCore(_First, _Count, _Val, _Al, tag);
    }

    /// <summary>
    /// The node is always destroyed, but its memory is freed only when bit 0 of _Flags is set; the
    /// pointer is returned either way.
    /// </summary>
    public static unsafe void* DeleteNode(std.MessageListTypes._Node* this_, uint _Flags)
    {
        DestructNode(this_);
        if ((_Flags & 1u) != 0u)
            @delete(this_);
        return this_;
    }

    public static unsafe std._Nonscalar_ptr_iterator_tag GetMessageIteratorCategory(MessageList.const_iterator* __unnamed000, MessageVector.iterator* __unnamed001)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    public static unsafe std._Nonscalar_ptr_iterator_tag GetMessagePointerCategory(CQMSL_Async_Message** __unnamed000, CQMSL_Async_Message** __unnamed001)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    /// <summary>
    /// Copies forward one message at a time through AssignMessage and returns the destination
    /// position just past the last message written.
    /// </summary>
    public static unsafe CQMSL_Async_Message* CopyMessagesCore(CQMSL_Async_Message* _First, CQMSL_Async_Message* _Last, CQMSL_Async_Message* _Dest, std._Nonscalar_ptr_iterator_tag __unnamed003)
    {
        if (_First != _Last)
        {
            do
            {
                AssignMessage(_Dest, _First);
                _Dest = (CQMSL_Async_Message*)((byte*)_Dest + 80);
                _First = (CQMSL_Async_Message*)((byte*)_First + 80);
            }
            while (_First != _Last);
        }
        return _Dest;
    }

    public static unsafe CQMSL_Async_Message* UninitializedCopyMessages(CQMSL_Async_Message* _First, CQMSL_Async_Message* _Last, CQMSL_Async_Message* _Dest, MessageAllocator* _Al)
    {
        var tag = default(std._Nonscalar_ptr_iterator_tag);
        return UninitializedCopyMessagesCore(_First, _Last, _Dest, _Al, tag);
    }

    /// <summary>
    /// Same back-to-front order as the packet version with an 80-byte stride, so a destination that
    /// overlaps the source from above is filled without clobbering unread messages.
    /// </summary>
    public static unsafe CQMSL_Async_Message* CopyMessagesBackwardCore(CQMSL_Async_Message* _First, CQMSL_Async_Message* _Last, CQMSL_Async_Message* _Dest, std._Nonscalar_ptr_iterator_tag __unnamed003)
    {
        if (_First != _Last)
        {
            do
            {
                _Last = (CQMSL_Async_Message*)((byte*)_Last - 80);
                _Dest = (CQMSL_Async_Message*)((byte*)_Dest - 80);
                AssignMessage(_Dest, _Last);
            }
            while (_Last != _First);
        }
        return _Dest;
    }

    /// <summary>
    /// Calls the message destructor on each element but never frees the storage; freeing is done
    /// separately through DeallocateMessages.
    /// </summary>
    public static unsafe void DestroyMessages(CQMSL_Async_Message* _First, CQMSL_Async_Message* _Last, MessageAllocator* _Al, std._Nonscalar_ptr_iterator_tag __unnamed003)
    {
        if (_First != _Last)
        {
            do
            {
                DestructMessage(_First);
                _First = (CQMSL_Async_Message*)((byte*)_First + 80);
            }
            while (_First != _Last);
        }
    }

    public static unsafe void ConstructMessageInAllocator(MessageAllocator* this_, CQMSL_Async_Message* _Ptr, CQMSL_Async_Message* _Val)
    {
        ConstructMessage(_Ptr, _Val);
    }

    public static unsafe void DestroyMessageInAllocator(MessageAllocator* this_, CQMSL_Async_Message* _Ptr)
    {
        DestructMessage(_Ptr);
    }

    /// <summary>
    /// List iterators compare by node address, so two iterators at the head sentinel are equal.
    /// </summary>
    public static unsafe bool MessageIteratorNotEqual(MessageList.const_iterator* this_, MessageList.const_iterator* _Right)
    {
        return ((int*)this_)[0] != ((int*)_Right)[0];
    }

    public static unsafe CQMSL_Async_Message* DereferenceMessageVectorIterator(MessageVector.iterator* this_)
    {
        return (CQMSL_Async_Message*)((int*)this_)[0];
    }

    /// <summary>
    /// Steps a vector iterator by one 80-byte message in place.
    /// </summary>
    public static unsafe MessageVector.iterator* IncrementMessageVectorIterator(MessageVector.iterator* this_)
    {
        ((int*)this_)[0] += 80;
        return this_;
    }

    public static unsafe bool MessageIteratorEqual(MessageList.const_iterator* this_, MessageList.const_iterator* _Right)
    {
        return ((int*)this_)[0] == ((int*)_Right)[0];
    }

    public static unsafe CQMSL_Async_Message* DereferenceMessageVectorConstIterator(MessageVector.const_iterator* this_)
    {
        return (CQMSL_Async_Message*)((int*)this_)[0];
    }

    /// <summary>
    /// Skips construction entirely when the target pointer is null.
    /// </summary>
    public static unsafe void ConstructMessage(CQMSL_Async_Message* _Ptr, CQMSL_Async_Message* _Val)
    {
        if (_Ptr != null)
        {
            CopyConstructMessage(_Ptr, _Val);
        }
    }

    public static unsafe void DestroyMessage(CQMSL_Async_Message* _Ptr)
    {
        DestructMessage(_Ptr);
    }

    /// <summary>
    /// Runs the destructor unconditionally and frees the memory only when bit 0 of _Flags is set,
    /// so clearing that bit lets the object's storage be reused.
    /// </summary>
    public static unsafe void* DeleteMessage(CQMSL_Async_Message* this_, uint _Flags)
    {
        DestructMessage(this_);
        if ((_Flags & 1u) != 0u)
            @delete(this_);
        return this_;
    }
}
