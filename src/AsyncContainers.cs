using System;

// The async containers' missing functions.
// CQMSL_Async_LogPacket (8): +0 payload size, +4 buffer (+0 payload size, +4 and +8 zero, payload
// from +12). CQMSL_Async_Message (80): name +0, text +28, type +56, time +64, level +72, id +76.
// Lists (12): +4 head node, +8 size; nodes +0 next, +4 previous, +8 value. UintVector (16): +4
// first, +8 last, +12 end of storage. Tree nodes: +0 left, +4 parent, +8 right, +12 value; the nil
// flag is at +21 (dispatcher) or +17 (listener); maps (12): +4 head (parent = root, left =
// leftmost, right = rightmost), +8 size. CQMSL_Async_Listener (16): +0 a word, +4 its DispatcherMap.
internal unsafe partial class Module
{
    public static CQMSL_Async_LogPacket* CopyConstructPacket(CQMSL_Async_LogPacket* target, CQMSL_Async_LogPacket* source)
    {
        uint size = *(uint*)source;
        uint buffer = *(uint*)((byte*)source + 4);
        *(uint*)target = size;
        *(int*)((byte*)target + 4) = buffer == 0u ? 0 : (int)memmove(@new(size + 12u), (void*)buffer, size + 12u);
        return target;
    }

    public static CQMSL_Async_LogPacket* AssignPacket(CQMSL_Async_LogPacket* target, CQMSL_Async_LogPacket* source)
    {
        if (target != source)
        {
            ReleasePacket(target);
            CopyConstructPacket(target, source);
        }
        return target;
    }

    public static void FreeBuffer(uint buffer) => delete((void*)buffer);

    public static void DestroyPacketsCore(CQMSL_Async_LogPacket* first, CQMSL_Async_LogPacket* last, PacketAllocator* allocator, std._Nonscalar_ptr_iterator_tag tag)
    {
        for (; first != last; first = (CQMSL_Async_LogPacket*)((byte*)first + 8))
            ReleasePacket(first);
    }

    public static void UninitializedFillPacketsCore(CQMSL_Async_LogPacket* first, uint count, CQMSL_Async_LogPacket* value, PacketAllocator* allocator, std._Nonscalar_ptr_iterator_tag tag)
    {
        for (; count > 0u; count--, first = (CQMSL_Async_LogPacket*)((byte*)first + 8))
            CopyConstructPacket(first, value);
    }

    /// <summary>Copy-constructs [first, last) into raw memory at dest; returns one past the last built.</summary>
    public static CQMSL_Async_LogPacket* UninitializedMovePacketRange(CQMSL_Async_LogPacket* first, CQMSL_Async_LogPacket* last, CQMSL_Async_LogPacket* dest, PacketAllocator* allocator, std._Nonscalar_ptr_iterator_tag tag)
    {
        for (; first != last; first = (CQMSL_Async_LogPacket*)((byte*)first + 8), dest = (CQMSL_Async_LogPacket*)((byte*)dest + 8))
            CopyConstructPacket(dest, first);
        return dest;
    }

    public static CQMSL_Async_LogPacket* UninitializedCopyPacketsCore(PacketVector.iterator first, PacketVector.iterator last, CQMSL_Async_LogPacket* dest, PacketAllocator* allocator, std._Nonscalar_ptr_iterator_tag tag) =>
        UninitializedMovePacketRange(DereferencePacketIterator(&first), DereferencePacketIterator(&last), dest, allocator, tag);

    /// <summary>Releases every packet, frees the nodes and leaves the head linked to itself.</summary>
    public static void ClearLogPacketList(LogPacketList* list)
    {
        int head = *(int*)((byte*)list + 4);
        int node = *(int*)head;
        while (node != head)
        {
            int next = *(int*)node;
            ReleasePacket(LogPacketNodeValue((std.LogPacketListTypes._Node*)node));
            delete((void*)node);
            node = next;
        }
        *(int*)head = head;
        *(int*)(head + 4) = head;
        *(int*)((byte*)list + 8) = 0;
    }

    /// <summary>Builds into raw memory: empty strings (zeroed), then an assignment.</summary>
    public static CQMSL_Async_Message* CopyConstructMessage(CQMSL_Async_Message* target, CQMSL_Async_Message* source)
    {
        new Span<byte>(target, 80).Clear();
        return AssignMessage(target, source);
    }

    public static void DestructMessage(CQMSL_Async_Message* message)
    {
        DestroyText(GetMessageName(message));
        DestroyText(GetMessageText(message));
    }

    public static void DestructNode(std.MessageListTypes._Node* node) => DestructMessage(NodeValue(node));

    public static void FillMessagesCore(CQMSL_Async_Message* first, uint count, CQMSL_Async_Message* value, MessageAllocator* allocator, std._Nonscalar_ptr_iterator_tag tag)
    {
        for (; count > 0u; count--, first = (CQMSL_Async_Message*)((byte*)first + 80))
            CopyConstructMessage(first, value);
    }

    public static CQMSL_Async_Message* UninitializedCopyMessagesCore(CQMSL_Async_Message* first, CQMSL_Async_Message* last, CQMSL_Async_Message* dest, MessageAllocator* allocator, std._Nonscalar_ptr_iterator_tag tag)
    {
        for (; first != last; first = (CQMSL_Async_Message*)((byte*)first + 80), dest = (CQMSL_Async_Message*)((byte*)dest + 80))
            CopyConstructMessage(dest, first);
        return dest;
    }

    /// <summary>Assigns the list's messages in [first, last) to the vector from dest; *result = dest end.</summary>
    public static MessageVector.iterator* CopyListToVectorCore(MessageVector.iterator* result, MessageList.const_iterator first, MessageList.const_iterator last, MessageVector.iterator dest, std._Nonscalar_ptr_iterator_tag tag)
    {
        for (; MessageIteratorNotEqual(&first, &last); InitMessageConstIterator(&first, (std.MessageListTypes._Node*)*(int*)NextNode(MessageConstIteratorNode(&first))))
        {
            AssignMessage(DereferenceMessageVectorIterator(&dest), DereferenceMessageConstIterator(&first));
            IncrementMessageVectorIterator(&dest);
        }
        *result = dest;
        return result;
    }

    /// <summary>Destroys and frees every node and leaves the head linked to itself.</summary>
    public static void ClearMessageList(MessageList* list)
    {
        std.MessageListTypes._Node* head = (std.MessageListTypes._Node*)*(int*)((byte*)list + 4);
        std.MessageListTypes._Node* node = (std.MessageListTypes._Node*)*(int*)NextNode(head);
        while (node != head)
        {
            std.MessageListTypes._Node* next = (std.MessageListTypes._Node*)*(int*)NextNode(node);
            DeleteNode(node, 1u);
            node = next;
        }
        *(int*)NextNode(head) = (int)head;
        *(int*)PrevNode(head) = (int)head;
        *(int*)((byte*)list + 8) = 0;
    }

    /// <summary>How many entries of the uint vector equal the code.</summary>
    public static uint FindFilterItem(FilterFields* fields, ushort* code)
    {
        uint* values = (uint*)*(int*)((byte*)fields + 4);
        uint size = UintVectorSize((UintVector*)fields);
        uint count = 0;
        for (uint i = 0; i < size; i++)
            if (values[i] == *code)
                count++;
        return count;
    }

    public static void ThrowUintVectorTooLong(UintVector* vector) => throw new InvalidOperationException("vector<T> too long");

    /// <summary>The pointer held in the 4-byte slot at node + offset (tree links, map heads).</summary>
    private static byte* TreeLink(void* node, int offset) => (byte*)*(int*)((byte*)node + offset);

    /// <summary>
    /// Moves the iterator's node to its in-order successor: the leftmost node of its right subtree,
    /// or the first ancestor it lies left of; from the rightmost node that is the head. The head
    /// stays.
    /// </summary>
    private static void TreeIncrement(int* it, int nilFlag)
    {
        byte* node = (byte*)*it;
        if (node[nilFlag] != 0)
            return;
        byte* next = TreeLink(node, 8);
        if (next[nilFlag] == 0)
        {
            while (TreeLink(next, 0)[nilFlag] == 0)
                next = TreeLink(next, 0);
        }
        else
        {
            while ((next = TreeLink(node, 4))[nilFlag] == 0 && node == TreeLink(next, 8))
                node = next;
        }
        *it = (int)next;
    }

    public static void DispatcherTreeIncrement(DispatcherMap.const_iterator* it) => TreeIncrement((int*)it, 21);

    public static void ListenerTreeIncrement(ListenerMap.const_iterator* it) => TreeIncrement((int*)it, 17);

    /// <summary>The first node whose key is not less than the key; the head when none.</summary>
    public static DispatcherTree._Node* DispatcherTreeLowerBound(DispatcherMap* map, CQMSL_Async_Listener.DispatcherWithHandle* key)
    {
        byte* found = TreeLink(map, 4);
        for (byte* node = TreeLink(found, 4); node[21] == 0;)
        {
            if (DispatcherKeyLess((DispatcherComparer*)map, DispatcherNodeValue((DispatcherTree._Node*)node), key))
                node = TreeLink(node, 8);
            else
                node = TreeLink(found = node, 0);
        }
        return (DispatcherTree._Node*)found;
    }

    /// <summary>The first node whose key is greater than the key; the head when none.</summary>
    public static DispatcherTree._Node* DispatcherTreeUpperBound(DispatcherMap* map, CQMSL_Async_Listener.DispatcherWithHandle* key)
    {
        byte* found = TreeLink(map, 4);
        for (byte* node = TreeLink(found, 4); node[21] == 0;)
        {
            if (DispatcherKeyLess((DispatcherComparer*)map, key, DispatcherNodeValue((DispatcherTree._Node*)node)))
                node = TreeLink(found = node, 0);
            else
                node = TreeLink(node, 8);
        }
        return (DispatcherTree._Node*)found;
    }

    public static ListenerTree._Node* ListenerTreeLowerBound(ListenerMap* map, CQMSL_Async_Listener** key)
    {
        byte* found = TreeLink(map, 4);
        for (byte* node = TreeLink(found, 4); node[17] == 0;)
        {
            if (ListenerKeyLess((ListenerComparer*)map, ListenerNodeValue((ListenerTree._Node*)node), key))
                node = TreeLink(node, 8);
            else
                node = TreeLink(found = node, 0);
        }
        return (ListenerTree._Node*)found;
    }

    public static ListenerTree._Node* ListenerTreeUpperBound(ListenerMap* map, CQMSL_Async_Listener** key)
    {
        byte* found = TreeLink(map, 4);
        for (byte* node = TreeLink(found, 4); node[17] == 0;)
        {
            if (ListenerKeyLess((ListenerComparer*)map, key, ListenerNodeValue((ListenerTree._Node*)node)))
                node = TreeLink(found = node, 0);
            else
                node = TreeLink(node, 8);
        }
        return (ListenerTree._Node*)found;
    }

    /// <summary>Adds the number of steps from first to last to *off.</summary>
    public static void DispatcherIteratorDistanceCore(DispatcherMap.iterator first, DispatcherMap.iterator last, uint* off, std.bidirectional_iterator_tag tag)
    {
        for (; *(int*)&first != *(int*)&last; DispatcherTreeIncrement((DispatcherMap.const_iterator*)&first))
            ++*off;
    }

    public static void ListenerIteratorDistanceCore(ListenerMap.iterator first, ListenerMap.iterator last, uint* off, std.bidirectional_iterator_tag tag)
    {
        for (; *(int*)&first != *(int*)&last; ListenerTreeIncrement((ListenerMap.const_iterator*)&first))
            ++*off;
    }

    /// <summary>Copies a dispatcher subtree below parent; the copy's empty links point at head.</summary>
    private static byte* CopyDispatcherSubtree(byte* source, byte* parent, byte* head)
    {
        if (source[21] != 0)
            return head;
        byte* node = (byte*)DispatcherNodeAllocate(null, 1u);
        memmove(node, source, 24u);
        *(int*)(node + 4) = (int)parent;
        *(int*)node = (int)CopyDispatcherSubtree(TreeLink(source, 0), node, head);
        *(int*)(node + 8) = (int)CopyDispatcherSubtree(TreeLink(source, 8), node, head);
        return node;
    }

    /// <summary>Copy-constructs a listener: its first word and a copy of its map under a new head.</summary>
    public static CQMSL_Async_Listener* CopyConstructListener(CQMSL_Async_Listener* target, CQMSL_Async_Listener* source)
    {
        byte* head = (byte*)DispatcherNodeAllocate(null, 1u);
        byte* sourceHead = TreeLink(source, 8);
        *(int*)head = *(int*)(head + 4) = *(int*)(head + 8) = (int)head;
        head[20] = 1;
        head[21] = 1;
        *(int*)target = *(int*)source;
        *(int*)((byte*)target + 8) = (int)head;
        *(int*)((byte*)target + 12) = 0;
        if (sourceHead != null && *(int*)((byte*)source + 12) != 0)
        {
            byte* root = CopyDispatcherSubtree(TreeLink(sourceHead, 4), head, head);
            byte* node = root;
            while (TreeLink(node, 0)[21] == 0)
                node = TreeLink(node, 0);
            *(int*)head = (int)node;
            for (node = root; TreeLink(node, 8)[21] == 0;)
                node = TreeLink(node, 8);
            *(int*)(head + 8) = (int)node;
            *(int*)(head + 4) = (int)root;
            *(int*)((byte*)target + 12) = *(int*)((byte*)source + 12);
        }
        return target;
    }

    /// <summary>Destroys a listener: frees its map's nodes and head.</summary>
    public static void DestructListener(CQMSL_Async_Listener* listener)
    {
        byte* head = TreeLink(listener, 8);
        if (head == null)
            return;
        DispatcherEraseTree((DispatcherMap*)((byte*)listener + 4), (DispatcherTree._Node*)TreeLink(head, 4));
        delete(head);
        *(int*)((byte*)listener + 8) = 0;
        *(int*)((byte*)listener + 12) = 0;
    }
}
