/*
 * Provides raw-pointer accessors and helpers for native containers in unmanaged memory: two binary
 * search trees whose nodes carry a color-style byte and a nil flag, one keyed by dispatcher
 * handles and one by listener pointers, plus a doubly linked list and a contiguous vector of log
 * packets. A log collector guards its packet list with a critical section. Most helpers reach
 * fields through fixed byte offsets on a 32-bit layout where pointers are four bytes, so every
 * offset here must match the structures wherever they are allocated. Each iterator is a single
 * node or element pointer. Tree stepping and bulk packet construction and destruction are handed
 * to routines such as DispatcherTreeIncrement, ListenerTreeIncrement, DestroyPacketsCore and
 * UninitializedFillPacketsCore.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal unsafe partial class Module
{
    /// <summary>
    /// Treats a DispatcherWithHandle as two 32-bit words at offsets 0 and 4, and two values are
    /// equal only when both words match: (3,7) equals (3,7) but not (3,8).
    /// </summary>
    [SpecialName]
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool DispatcherEquals(CQMSL_Async_Listener.DispatcherWithHandle* e, CQMSL_Async_Listener.DispatcherWithHandle* rhs)
    {
        return *(int*)e == *(int*)rhs && *(int*)((byte*)e + 4) == *(int*)((byte*)rhs + 4);
    }

    /// <summary>
    /// Exact negation of DispatcherEquals, so it is true when either word differs.
    /// </summary>
    [SpecialName]
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool DispatcherNotEquals(CQMSL_Async_Listener.DispatcherWithHandle* e, CQMSL_Async_Listener.DispatcherWithHandle* rhs)
    {
        return !(*(int*)e == *(int*)rhs && *(int*)((byte*)e + 4) == *(int*)((byte*)rhs + 4));
    }

    /// <summary>
    /// Reuses the storage at e. DestructListener first releases whatever e holds, then
    /// CopyConstructListener builds a copy of rhs in place, and e is returned so calls can be
    /// chained.
    /// </summary>
    [SpecialName]
    public static CQMSL_Async_Listener* CopyAssignListener(CQMSL_Async_Listener* e, CQMSL_Async_Listener* rhs)
    {
        DestructListener(e);
        CopyConstructListener(e, rhs);
        return e;
    }

    /// <summary>
    /// A dispatcher iterator is one pointer-sized word. This copies the word at offset 4 of the map
    /// into h and returns h; DispatcherMapHeadPointer reads the same head-node pointer.
    /// </summary>
    public static DispatcherMap.iterator* DispatcherMapBeginIterator(DispatcherMap* e, DispatcherMap.iterator* h)
    {
        *(int*)h = *(int*)((byte*)e + 4);
        return h;
    }

    /// <summary>
    /// Const and mutable begin read the same word, so both start at the same node.
    /// </summary>
    public static DispatcherMap.const_iterator* DispatcherMapBeginConstIterator(DispatcherMap* e, DispatcherMap.const_iterator* h)
    {
        *(int*)h = *(int*)((byte*)e + 4);
        return h;
    }

    /// <summary>
    /// The element count lives at offset 8 of the map, right after the head pointer, and is read as
    /// unsigned.
    /// </summary>
    public static uint DispatcherMapCount(DispatcherMap* e)
    {
        return (uint)*(int*)((byte*)e + 8);
    }

    /// <summary>
    /// IndexCursor keeps a filter pointer at offset 4, and the Position comparison helpers below
    /// order cursors by this same word.
    /// </summary>
    public static CQMSL_Async_Filter* GetPositionFilter(IndexCursor* e)
    {
        return *(CQMSL_Async_Filter**)((byte*)e + 4);
    }

    /// <summary>
    /// Orders cursors by the word at offset 4 read as unsigned, so 0x80000000 ranks above
    /// 0x7FFFFFFF instead of counting as negative.
    /// </summary>
    [SpecialName]
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool PositionLessThan(IndexCursor* e, IndexCursor* rhs)
    {
        return (uint)*(int*)((byte*)e + 4) < (uint)*(int*)((byte*)rhs + 4);
    }

    [SpecialName]
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool PositionGreaterThan(IndexCursor* e, IndexCursor* rhs)
    {
        return (uint)*(int*)((byte*)e + 4) > (uint)*(int*)((byte*)rhs + 4);
    }

    /// <summary>
    /// Defined as the negation of PositionGreaterThan so it stays consistent with the strict
    /// comparisons.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool PositionLessOrEqual(IndexCursor* e, IndexCursor* rhs)
    {
        return !((uint)*(int*)((byte*)e + 4) > (uint)*(int*)((byte*)rhs + 4));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool PositionGreaterOrEqual(IndexCursor* e, IndexCursor* rhs)
    {
        return !((uint)*(int*)((byte*)e + 4) < (uint)*(int*)((byte*)rhs + 4));
    }

    [SpecialName]
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool PositionNotEquals(IndexCursor* e, IndexCursor* rhs)
    {
        // Equality only needs a raw bit comparison, so the signed read gives the same answer as
        // the unsigned reads used for ordering.
        return *(int*)((byte*)e + 4) != *(int*)((byte*)rhs + 4);
    }

    [SpecialName]
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool PositionEquals(IndexCursor* e, IndexCursor* rhs)
    {
        return *(int*)((byte*)e + 4) == *(int*)((byte*)rhs + 4);
    }

    /// <summary>
    /// True when the cursor's filter word at offset 4 is zero, that is, when it holds a null filter
    /// pointer.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool PositionIsZero(IndexCursor* e)
    {
        return *(int*)((byte*)e + 4) == 0;
    }

    /// <summary>
    /// Uses the same layout as the dispatcher map: the head pointer at offset 4 becomes the
    /// iterator's single word.
    /// </summary>
    public static ListenerMap.iterator* ListenerMapBeginIterator(ListenerMap* e, ListenerMap.iterator* h)
    {
        *(int*)h = *(int*)((byte*)e + 4);
        return h;
    }

    /// <summary>
    /// Listener tree nodes store their value, a listener pointer, at byte 12 after the left, parent
    /// and right links. This returns the address of that slot so callers can read or replace it.
    /// </summary>
    public static CQMSL_Async_Listener** IteratorListenerSlot(ListenerMap.iterator* e)
    {
        return (CQMSL_Async_Listener**)(*(byte**)e + 12);
    }

    /// <summary>
    /// Mutable and const listener iterators share one pointer-word layout, so the cast lets the
    /// const increment routine advance this iterator in place.
    /// </summary>
    public static ListenerMap.iterator* IteratorIncrement(ListenerMap.iterator* e)
    {
        ListenerTreeIncrement((ListenerMap.const_iterator*)e);
        return e;
    }

    /// <summary>
    /// Iterators compare equal exactly when they point at the same node; the values stored in the
    /// nodes are not examined.
    /// </summary>
    [SpecialName]
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool ConstIteratorNotEquals(ListenerMap.const_iterator* e, ListenerMap.const_iterator* _Right)
    {
        return *(byte**)e != *(byte**)_Right;
    }

    /// <summary>
    /// Clears the node pointer so the iterator refers to no node.
    /// </summary>
    [SpecialName]
    public static DispatcherMap.iterator* DispatcherIteratorReset(DispatcherMap.iterator* e)
    {
        *(byte**)e = null;
        return e;
    }

    /// <summary>
    /// Dispatcher node values sit at byte 12, as in the listener tree, but here the value is the
    /// 8-byte two-word DispatcherWithHandle.
    /// </summary>
    public static CQMSL_Async_Listener.DispatcherWithHandle* DispatcherIteratorValueRef(DispatcherMap.iterator* e)
    {
        return (CQMSL_Async_Listener.DispatcherWithHandle*)(*(byte**)e + 12);
    }

    /// <summary>
    /// Advances through DispatcherTreeIncrement by viewing the iterator as a const iterator, which
    /// has the same single-word layout.
    /// </summary>
    public static DispatcherMap.iterator* DispatcherIteratorIncrement(DispatcherMap.iterator* e)
    {
        DispatcherTreeIncrement((DispatcherMap.const_iterator*)e);
        return e;
    }

    [SpecialName]
    public static DispatcherMap.const_iterator* DispatcherConstIteratorReset(DispatcherMap.const_iterator* e)
    {
        *(byte**)e = null;
        return e;
    }

    public static CQMSL_Async_Listener.DispatcherWithHandle* DispatcherConstIteratorValueRef(DispatcherMap.const_iterator* e)
    {
        return (CQMSL_Async_Listener.DispatcherWithHandle*)(*(byte**)e + 12);
    }

    public static DispatcherMap.const_iterator* DispatcherConstIteratorIncrement(DispatcherMap.const_iterator* e)
    {
        DispatcherTreeIncrement(e);
        return e;
    }

    [SpecialName]
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool DispatcherConstIteratorNotEquals(DispatcherMap.const_iterator* e, DispatcherMap.const_iterator* _Right)
    {
        return *(byte**)e != *(byte**)_Right;
    }

    /// <summary>
    /// Dispatcher node layout: left link at 0, parent at 4, right at 8, the 8-byte value at 12, a
    /// flag byte at 20 and the nil flag at 21, inside the 24 bytes DispatcherNodeAllocate reserves.
    /// A nonzero byte here marks a sentinel node, and DispatcherEraseTree stops there.
    /// </summary>
    public static sbyte* DispatcherNodeIsNilFlag(DispatcherTree._Node* _Pnode)
    {
        return (sbyte*)((byte*)_Pnode + 21);
    }

    public static CQMSL_Async_Listener.DispatcherWithHandle* DispatcherNodeValue(DispatcherTree._Node* _Pnode)
    {
        return (CQMSL_Async_Listener.DispatcherWithHandle*)((byte*)_Pnode + 12);
    }

    public static DispatcherTree._Node** DispatcherNodeLeftLink(DispatcherTree._Node* _Pnode)
    {
        return (DispatcherTree._Node**)_Pnode;
    }

    public static DispatcherTree._Node** DispatcherNodeRightLink(DispatcherTree._Node* _Pnode)
    {
        return (DispatcherTree._Node**)((byte*)_Pnode + 8);
    }

    /// <summary>
    /// This and DispatcherMapRootPointer both return the head node pointer stored at offset 4 of
    /// the map, not a field inside the head.
    /// </summary>
    public static DispatcherTree._Node** DispatcherMapHeadPointer(DispatcherMap* e)
    {
        return *(DispatcherTree._Node***)((byte*)e + 4);
    }

    public static DispatcherTree._Node** DispatcherMapRootPointer(DispatcherMap* e)
    {
        return *(DispatcherTree._Node***)((byte*)e + 4);
    }

    /// <summary>
    /// Returns the address of the head node's parent link at byte 4 of the head;
    /// DispatcherMapHeadNodeSlot returns the same address.
    /// </summary>
    public static DispatcherTree._Node** DispatcherMapRootSlot(DispatcherMap* e)
    {
        return (DispatcherTree._Node**)(*(byte**)((byte*)e + 4) + 4);
    }

    public static CQMSL_Async_Listener.DispatcherWithHandle* DispatcherValueIdentity(CQMSL_Async_Listener.DispatcherWithHandle* _Val)
    {
        return _Val;
    }

    [SpecialName]
    public static DispatcherAllocator* DispatcherAllocatorSelf(DispatcherAllocator* e)
    {
        return e;
    }

    /// <summary>
    /// Lexicographic order on the two words, both read as unsigned. The first word decides unless
    /// the two are equal, and then the second breaks the tie: (1,5) &lt; (1,7) is true and (2,0)
    /// &lt; (1,9) is false. (4,4) &lt; (4,4) is false, so equal keys are never less than each
    /// other.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool DispatcherKeyLess(DispatcherComparer* e, CQMSL_Async_Listener.DispatcherWithHandle* _Left, CQMSL_Async_Listener.DispatcherWithHandle* _Right)
    {
        uint leftKey = (uint)*(int*)_Left;
        uint rightKey = (uint)*(int*)_Right;
        return leftKey == rightKey ? (uint)*(int*)((byte*)_Left + 4) < (uint)*(int*)((byte*)_Right + 4) : leftKey < rightKey;
    }

    /// <summary>
    /// Listener node layout: links at 0, 4 and 8, the listener pointer at 12, a color byte at 16
    /// and the nil flag at 17, inside the 20 bytes ListenerNodeAllocate reserves per node.
    /// </summary>
    public static sbyte* ListenerNodeIsNilFlag(ListenerTree._Node* _Pnode)
    {
        return (sbyte*)((byte*)_Pnode + 17);
    }

    public static CQMSL_Async_Listener** ListenerNodeValue(ListenerTree._Node* _Pnode)
    {
        return (CQMSL_Async_Listener**)((byte*)_Pnode + 12);
    }

    public static ListenerTree._Node** ListenerNodeLeftLink(ListenerTree._Node* _Pnode)
    {
        return (ListenerTree._Node**)_Pnode;
    }

    public static ListenerTree._Node** ListenerNodeRightLink(ListenerTree._Node* _Pnode)
    {
        return (ListenerTree._Node**)((byte*)_Pnode + 8);
    }

    public static ListenerTree._Node** ListenerTreeRootPointer(ListenerMap* e)
    {
        return *(ListenerTree._Node***)((byte*)e + 4);
    }

    public static ListenerTree._Node** ListenerTreeRootSlot(ListenerMap* e)
    {
        return (ListenerTree._Node**)(*(byte**)((byte*)e + 4) + 4);
    }

    public static CQMSL_Async_Listener** ListenerValueIdentity(CQMSL_Async_Listener** _Val)
    {
        return _Val;
    }

    [SpecialName]
    public static ListenerAllocator* ListenerAllocatorSelf(ListenerAllocator* e)
    {
        return e;
    }

    /// <summary>
    /// Orders listener entries by the listener object's address compared as an unsigned 32-bit
    /// value, so the order depends on where listeners sit in memory, not on their contents.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool ListenerKeyLess(ListenerComparer* e, CQMSL_Async_Listener** _Left, CQMSL_Async_Listener** _Right)
    {
        return (uint)*(int*)_Left < (uint)*(int*)_Right;
    }

    /// <summary>
    /// Wraps a raw node pointer as an iterator without any check on the node.
    /// </summary>
    [SpecialName]
    public static ListenerMap.iterator* ListenerMapIteratorFromNode(ListenerMap.iterator* e, ListenerTree._Node* _Pnode)
    {
        *(ListenerTree._Node**)e = _Pnode;
        return e;
    }

    public static ListenerMap.iterator* ListenerMapIteratorIncrement(ListenerMap.iterator* e)
    {
        ListenerTreeIncrement((ListenerMap.const_iterator*)e);
        return e;
    }

    public static CQMSL_Async_Listener** ListenerMapIteratorValueRef(ListenerMap.const_iterator* e)
    {
        return (CQMSL_Async_Listener**)(*(byte**)e + 12);
    }

    public static ListenerMap.const_iterator* ListenerMapConstIteratorIncrement(ListenerMap.const_iterator* e)
    {
        ListenerTreeIncrement(e);
        return e;
    }

    [SpecialName]
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool ListenerMapConstIteratorEquals(ListenerMap.const_iterator* e, ListenerMap.const_iterator* _Right)
    {
        return *(byte**)e == *(byte**)_Right;
    }

    /// <summary>
    /// Exposes the node pointer so tree routines can work on nodes directly.
    /// </summary>
    public static ListenerTree._Node* ListenerMapConstIteratorNode(ListenerMap.const_iterator* e)
    {
        return *(ListenerTree._Node**)e;
    }

    [SpecialName]
    public static DispatcherMap.iterator* DispatcherIteratorFromNode(DispatcherMap.iterator* e, DispatcherTree._Node* _Pnode)
    {
        *(DispatcherTree._Node**)e = _Pnode;
        return e;
    }

    public static CQMSL_Async_Listener.DispatcherWithHandle* DispatcherIteratorValueAddress(DispatcherMap.iterator* e)
    {
        return (CQMSL_Async_Listener.DispatcherWithHandle*)(*(byte**)e + 12);
    }

    public static DispatcherMap.iterator* DispatcherIteratorAdvance(DispatcherMap.iterator* e)
    {
        DispatcherTreeIncrement((DispatcherMap.const_iterator*)e);
        return e;
    }

    [SpecialName]
    public static DispatcherMap.const_iterator* DispatcherConstIteratorFromNode(DispatcherMap.const_iterator* e, DispatcherTree._Node* _Pnode)
    {
        *(DispatcherTree._Node**)e = _Pnode;
        return e;
    }

    public static CQMSL_Async_Listener.DispatcherWithHandle* DispatcherConstIteratorValueAddress(DispatcherMap.const_iterator* e)
    {
        return (CQMSL_Async_Listener.DispatcherWithHandle*)(*(byte**)e + 12);
    }

    [SpecialName]
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool DispatcherConstIteratorEquals(DispatcherMap.const_iterator* e, DispatcherMap.const_iterator* _Right)
    {
        return *(byte**)e == *(byte**)_Right;
    }

    public static DispatcherTree._Node* DispatcherConstIteratorNode(DispatcherMap.const_iterator* e)
    {
        return *(DispatcherTree._Node**)e;
    }

    /// <summary>
    /// Byte 20 sits next to the nil flag, in the position where the listener layout keeps its color
    /// byte.
    /// </summary>
    public static sbyte* DispatcherNodeIsHeadFlag(DispatcherTree._Node* _Pnode)
    {
        return (sbyte*)((byte*)_Pnode + 20);
    }

    /// <summary>
    /// The parent link sits between the left and right links.
    /// </summary>
    public static DispatcherTree._Node** DispatcherNodeParentLink(DispatcherTree._Node* _Pnode)
    {
        return (DispatcherTree._Node**)((byte*)_Pnode + 4);
    }

    /// <summary>
    /// Returns the same address as DispatcherNodeValue.
    /// </summary>
    public static CQMSL_Async_Listener.DispatcherWithHandle* DispatcherNodeValueSlot(DispatcherTree._Node* _Pnode)
    {
        return (CQMSL_Async_Listener.DispatcherWithHandle*)((byte*)_Pnode + 12);
    }

    /// <summary>
    /// Returns a fixed limit whatever the map holds; DispatcherMaxSize returns the same figure.
    /// </summary>
    public static uint DispatcherMapMaxSize(DispatcherMap* e)
    {
        return 0x1FFFFFFF;
    }

    /// <summary>
    /// Stores in h the node that DispatcherTreeLowerBound finds for _Keyval under the
    /// DispatcherKeyLess order. UpperBound below does the same with DispatcherTreeUpperBound.
    /// </summary>
    public static DispatcherMap.iterator* DispatcherMapLowerBound(DispatcherMap* e, DispatcherMap.iterator* h, CQMSL_Async_Listener.DispatcherWithHandle* _Keyval)
    {
        *(DispatcherTree._Node**)h = DispatcherTreeLowerBound(e, _Keyval);
        return h;
    }

    public static DispatcherMap.iterator* DispatcherMapUpperBound(DispatcherMap* e, DispatcherMap.iterator* h, CQMSL_Async_Listener.DispatcherWithHandle* _Keyval)
    {
        *(DispatcherTree._Node**)h = DispatcherTreeUpperBound(e, _Keyval);
        return h;
    }

    /// <summary>
    /// Returns the address of the head node's right link at byte 8 of the head.
    /// </summary>
    public static DispatcherTree._Node** DispatcherMapHeadSlot(DispatcherMap* e)
    {
        return (DispatcherTree._Node**)(*(byte**)((byte*)e + 4) + 8);
    }

    /// <summary>
    /// No per-instance comparer or allocator state is set up here, so construction just returns e.
    /// </summary>
    [SpecialName]
    public static DispatcherMapStorage* DispatcherMapAllocatorInit(DispatcherMapStorage* e, DispatcherComparer* _Parg, DispatcherAllocator* _Al)
    {
        return e;
    }

    [SpecialName]
    public static DispatcherAllocator* DispatcherAllocatorCopy(DispatcherAllocator* e, DispatcherAllocator* __unnamed000)
    {
        return e;
    }

    /// <summary>
    /// The count argument is ignored, because each node comes from its own call to new and one
    /// delete frees it.
    /// </summary>
    public static void DispatcherNodeDeallocate(DispatcherNodeAllocator* e, DispatcherTree._Node* _Ptr, uint __unnamed001)
    {
        delete(_Ptr);
    }

    public static void DispatcherNodePtrDeallocate(DispatcherNodePtrAllocator* e, DispatcherTree._Node** _Ptr)
    {

    }

    /// <summary>
    /// ListenerNodeConstruct writes the color byte at 16 from its _Carg argument.
    /// </summary>
    public static sbyte* ListenerNodeColorFlag(ListenerTree._Node* _Pnode)
    {
        return (sbyte*)((byte*)_Pnode + 16);
    }

    public static ListenerTree._Node** ListenerNodeParentLink(ListenerTree._Node* _Pnode)
    {
        return (ListenerTree._Node**)((byte*)_Pnode + 4);
    }

    public static CQMSL_Async_Listener** ListenerNodeValueSlot(ListenerTree._Node* _Pnode)
    {
        return (CQMSL_Async_Listener**)((byte*)_Pnode + 12);
    }

    /// <summary>
    /// Returns a fixed limit, the same figure as ListenerMaxSize.
    /// </summary>
    public static uint ListenerMapMaxSize(ListenerMap* e)
    {
        return 0x3FFFFFFF;
    }

    public static ListenerMap.iterator* ListenerMapLowerBound(ListenerMap* e, ListenerMap.iterator* h, CQMSL_Async_Listener** _Keyval)
    {
        *(ListenerTree._Node**)h = ListenerTreeLowerBound(e, _Keyval);
        return h;
    }

    public static ListenerMap.iterator* ListenerMapUpperBound(ListenerMap* e, ListenerMap.iterator* h, CQMSL_Async_Listener** _Keyval)
    {
        *(ListenerTree._Node**)h = ListenerTreeUpperBound(e, _Keyval);
        return h;
    }

    /// <summary>
    /// Returns the address of the listener head node's right link at byte 8.
    /// </summary>
    public static ListenerTree._Node** ListenerTreeHeadSlot(ListenerMap* e)
    {
        return (ListenerTree._Node**)(*(byte**)((byte*)e + 4) + 8);
    }

    [SpecialName]
    public static ListenerMapStorage* ListenerMapAllocatorInit(ListenerMapStorage* e, ListenerComparer* _Parg, ListenerAllocator* _Al)
    {
        return e;
    }

    [SpecialName]
    public static ListenerAllocator* ListenerAllocatorCopy(ListenerAllocator* e, ListenerAllocator* __unnamed000)
    {
        return e;
    }

    /// <summary>
    /// The count is ignored, and each node is freed with a single delete.
    /// </summary>
    public static void ListenerNodeDeallocate(ListenerNodeAllocator* e, ListenerTree._Node* _Ptr, uint __unnamed001)
    {
        delete(_Ptr);
    }

    public static void ListenerNodePtrDeallocate(ListenerNodePtrAllocator* e, ListenerTree._Node** _Ptr)
    {

    }

    [SpecialName]
    public static ListenerMap.const_iterator* ListenerConstIteratorFromNode(ListenerMap.const_iterator* e, ListenerTree._Node* _Pnode)
    {
        *(ListenerTree._Node**)e = _Pnode;
        return e;
    }

    public static ListenerMap.const_iterator* ListenerConstIteratorAdvance(ListenerMap.const_iterator* e)
    {
        ListenerTreeIncrement(e);
        return e;
    }

    public static DispatcherMap.const_iterator* DispatcherConstIteratorNext(DispatcherMap.const_iterator* e)
    {
        DispatcherTreeIncrement(e);
        return e;
    }

    /// <summary>
    /// Frees every node under _Rootnode. Each pass recurses into the right subtree, steps to the
    /// left child and deletes the node it just left, so recursion follows right links while left
    /// chains are walked in the loop. Walking stops at a node whose nil flag at byte 21 is set, so
    /// a sentinel is never freed and a sentinel root frees nothing.
    /// </summary>
    public static void DispatcherEraseTree(DispatcherMap* e, DispatcherTree._Node* _Rootnode)
    {
        DispatcherTree._Node* h = _Rootnode;
        if (*(sbyte*)((byte*)_Rootnode + 21) == 0)
        {
            do
            {
                DispatcherEraseTree(e, (DispatcherTree._Node*)*(int*)((byte*)h + 8));
                // The left link must be read before delete, because the node's memory is gone
                // afterwards.
                h = (DispatcherTree._Node*)*(int*)h;
                delete(_Rootnode);
                _Rootnode = h;
            }
            while (*(sbyte*)((byte*)h + 21) == 0);
        }
    }

    [SpecialName]
    public static DispatcherTreeStorage* DispatcherTreeAllocatorInit(DispatcherTreeStorage* e, DispatcherComparer* _Parg, DispatcherAllocator* _Al)
    {
        return e;
    }

    public static uint DispatcherMaxSize(DispatcherAllocator* e)
    {
        return 0x1FFFFFFF;
    }

    /// <summary>
    /// Each dispatcher node takes 0x18 bytes, so a _Count of 2 requests 48 bytes from new.
    /// </summary>
    public static DispatcherTree._Node* DispatcherNodeAllocate(DispatcherNodeAllocator* e, uint _Count)
    {
        return (DispatcherTree._Node*)Module.@new(0x18 * _Count);
    }

    public static void DispatcherNodeFree(DispatcherNodeAllocator* e, DispatcherTree._Node* _Ptr)
    {

    }

    /// <summary>
    /// Tears down nodes the same way as DispatcherEraseTree, using the listener layout with the nil
    /// flag at byte 17. Only the nodes are freed; the listener objects that their values point to
    /// are left alone.
    /// </summary>
    public static void ListenerEraseTree(ListenerMap* e, ListenerTree._Node* _Rootnode)
    {
        ListenerTree._Node* h = _Rootnode;
        if (*(sbyte*)((byte*)_Rootnode + 17) == 0)
        {
            do
            {
                ListenerEraseTree(e, (ListenerTree._Node*)*(int*)((byte*)h + 8));
                h = (ListenerTree._Node*)*(int*)h;
                delete(_Rootnode);
                _Rootnode = h;
            }
            while (*(sbyte*)((byte*)h + 17) == 0);
        }
    }

    [SpecialName]
    public static ListenerTreeStorage* ListenerTreeAllocatorInit(ListenerTreeStorage* e, ListenerComparer* _Parg, ListenerAllocator* _Al)
    {
        return e;
    }

    public static uint ListenerMaxSize(ListenerAllocator* e)
    {
        return 0x3FFFFFFF;
    }

    /// <summary>
    /// Each listener node takes 20 bytes, so a _Count of 3 asks new for 60 bytes.
    /// </summary>
    public static ListenerTree._Node* ListenerNodeAllocate(ListenerNodeAllocator* e, uint _Count)
    {
        return (ListenerTree._Node*)Module.@new(0x14 * _Count);
    }

    public static void ListenerNodeFree(ListenerNodeAllocator* e, ListenerTree._Node* _Ptr)
    {

    }

    /// <summary>
    /// Fills every field of a freshly allocated listener node: the three links, a copy of the
    /// listener pointer from *_Val and the color from _Carg. The nil flag is cleared so tree walks,
    /// ListenerEraseTree included, treat it as a real node.
    /// </summary>
    [SpecialName]
    public static ListenerTree._Node* ListenerNodeConstruct(ListenerTree._Node* e, ListenerTree._Node* _Larg, ListenerTree._Node* _Parg, ListenerTree._Node* _Rarg, CQMSL_Async_Listener** _Val, sbyte _Carg)
    {
        *(ListenerTree._Node**)e = _Larg;
        *(ListenerTree._Node**)((byte*)e + 4) = _Parg;
        *(ListenerTree._Node**)((byte*)e + 8) = _Rarg;
        *(CQMSL_Async_Listener**)((byte*)e + 12) = *_Val;
        *(sbyte*)((byte*)e + 16) = _Carg;
        *(sbyte*)((byte*)e + 17) = 0;
        return e;
    }

    public static DispatcherTree._Node** DispatcherMapHeadNodeSlot(DispatcherMap* e)
    {
        return (DispatcherTree._Node**)(*(byte**)((byte*)e + 4) + 4);
    }

    [SpecialName]
    public static DispatcherTree* DispatcherTreeInit(DispatcherTree* e, DispatcherComparer* _Parg, DispatcherAllocator* _Al)
    {
        return e;
    }

    /// <summary>
    /// A null destination makes this a no-op; otherwise the node pointer in *_Val is copied into
    /// *_Ptr.
    /// </summary>
    public static void DispatcherNodePtrAssign(DispatcherNodePtrAllocator* e, DispatcherTree._Node** _Ptr, DispatcherTree._Node** _Val)
    {
        if (_Ptr == null)
            return;
        *_Ptr = *_Val;
    }

    /// <summary>
    /// Returns the same address as ListenerTreeRootSlot, the head's parent link at byte 4.
    /// </summary>
    public static ListenerTree._Node** ListenerTreeRootSlotCopy(ListenerMap* e)
    {
        return (ListenerTree._Node**)(*(byte**)((byte*)e + 4) + 4);
    }

    [SpecialName]
    public static ListenerTree* ListenerTreeInit(ListenerTree* e, ListenerComparer* _Parg, ListenerAllocator* _Al)
    {
        return e;
    }

    public static void ListenerNodePtrAssign(ListenerNodePtrAllocator* e, ListenerTree._Node** _Ptr, ListenerTree._Node** _Val)
    {
        if (_Ptr == null)
            return;
        *_Ptr = *_Val;
    }

    [SpecialName]
    public static DispatcherComparerHolder* DispatcherComparerHolderInit(DispatcherComparerHolder* e, DispatcherComparer _Parg)
    {
        return e;
    }

    [SpecialName]
    public static ListenerComparerHolder* ListenerComparerHolderInit(ListenerComparerHolder* e, ListenerComparer _Parg)
    {
        return e;
    }

    /// <summary>
    /// Builds a bidirectional_iterator_tag only to pick the matching overload of
    /// DispatcherIteratorDistanceCore, which receives _Off for the result.
    /// </summary>
    public static void DispatcherIteratorDistance(DispatcherMap.iterator _First, DispatcherMap.iterator _Last, uint* _Off)
    {
        std.bidirectional_iterator_tag tag = new std.bidirectional_iterator_tag();
        DispatcherIteratorDistanceCore(_First, _Last, _Off, tag);
    }

    public static void ListenerIteratorDistance(ListenerMap.iterator _First, ListenerMap.iterator _Last, uint* _Off)
    {
        std.bidirectional_iterator_tag tag = new std.bidirectional_iterator_tag();
        ListenerIteratorDistanceCore(_First, _Last, _Off, tag);
    }

    public static void DispatcherNodePtrCleanup(DispatcherTree._Node** _Ptr)
    {

    }

    public static void ListenerNodePtrCleanup(ListenerTree._Node** _Ptr)
    {

    }

    [SpecialName]
    public static DispatcherNodePtrAllocator* DispatcherNodePtrAllocatorCopy(DispatcherNodePtrAllocator* e, DispatcherAllocator* __unnamed000)
    {
        return e;
    }

    /// <summary>
    /// Makes the same 24-bytes-per-node request as DispatcherNodeAllocate, without an allocator
    /// object.
    /// </summary>
    public static DispatcherTree._Node* DispatcherNodeAllocateCount(uint _Count, DispatcherTree._Node* __unnamed001)
    {
        return (DispatcherTree._Node*)Module.@new(0x18 * _Count);
    }

    public static void DispatcherNodeRelease(DispatcherTree._Node* _Ptr)
    {

    }

    [SpecialName]
    public static ListenerNodePtrAllocator* ListenerNodePtrAllocatorCopy(ListenerNodePtrAllocator* e, ListenerAllocator* __unnamed000)
    {
        return e;
    }

    /// <summary>
    /// Requests 20 bytes per node, matching ListenerNodeAllocate.
    /// </summary>
    public static ListenerTree._Node* ListenerNodeAllocateCount(uint _Count, ListenerTree._Node* __unnamed001)
    {
        return (ListenerTree._Node*)Module.@new(0x14 * _Count);
    }

    public static void ListenerNodeRelease(ListenerTree._Node* _Ptr)
    {

    }

    [SpecialName]
    public static DispatcherNodeAllocator* DispatcherNodeAllocatorCopy(DispatcherNodeAllocator* e, DispatcherAllocator* __unnamed000)
    {
        return e;
    }

    public static void DispatcherNodeLinkAssign(DispatcherTree._Node** _Ptr, DispatcherTree._Node** _Val)
    {
        if (_Ptr == null)
            return;
        *_Ptr = *_Val;
    }

    [SpecialName]
    public static ListenerNodeAllocator* ListenerNodeAllocatorCopy(ListenerNodeAllocator* e, ListenerAllocator* __unnamed000)
    {
        return e;
    }

    public static void ListenerNodeLinkAssign(ListenerTree._Node** _Ptr, ListenerTree._Node** _Val)
    {
        if (_Ptr == null)
            return;
        *_Ptr = *_Val;
    }

    /// <summary>
    /// Returns the tag storage it was given; the iterator argument only takes part in overload
    /// selection.
    /// </summary>
    public static std.bidirectional_iterator_tag* DispatcherIteratorCategory(std.bidirectional_iterator_tag* e, DispatcherMap.iterator* __unnamed000)
    {
        return e;
    }

    public static std.bidirectional_iterator_tag* ListenerIteratorCategory(std.bidirectional_iterator_tag* e, ListenerMap.iterator* __unnamed000)
    {
        return e;
    }

    /// <summary>
    /// The collector guards its state with a critical section at offset 4. The packet list at
    /// offset 60 is emptied while the lock is held, so another thread entering the same section
    /// never sees a half-cleared list.
    /// </summary>
    public static void LogCollectorLockedClear(CQMSL_Async_LogCollector* e)
    {
        _RTL_CRITICAL_SECTION* lockSection = (_RTL_CRITICAL_SECTION*)((byte*)e + 4);
        EnterCriticalSection(lockSection);
        ClearLogPacketList((LogPacketList*)((byte*)e + 60));
        LeaveCriticalSection(lockSection);
    }

    /// <summary>
    /// Offset 68 is the size field of the packet list at 60, since LogPacketListSize reads a list's
    /// count 8 bytes in. It is read under the lock for a consistent snapshot, which may change as
    /// soon as the lock is released.
    /// </summary>
    public static uint LogCollectorLockedCount(CQMSL_Async_LogCollector* e)
    {
        _RTL_CRITICAL_SECTION* lockSection = (_RTL_CRITICAL_SECTION*)((byte*)e + 4);
        EnterCriticalSection(lockSection);
        int result = *(int*)((byte*)e + 68);
        LeaveCriticalSection(lockSection);
        return (uint)result;
    }

    /// <summary>
    /// Does the same locked read as LogCollectorLockedCount and returns it as a signed int.
    /// </summary>
    public static int LogCollectorLockedSize(CQMSL_Async_LogCollector* e)
    {
        _RTL_CRITICAL_SECTION* lockSection = (_RTL_CRITICAL_SECTION*)((byte*)e + 4);
        EnterCriticalSection(lockSection);
        int result = *(int*)((byte*)e + 68);
        LeaveCriticalSection(lockSection);
        return result;
    }

    /// <summary>
    /// Packet list layout: head node pointer at offset 4 and element count at offset 8. Begin
    /// copies the head pointer word into the iterator.
    /// </summary>
    public static LogPacketList.const_iterator* LogPacketListConstBegin(LogPacketList* e, LogPacketList.const_iterator* h)
    {
        *(int*)h = *(int*)((byte*)e + 4);
        return h;
    }

    /// <summary>
    /// Reads the count without taking any lock. LogCollectorLockedCount wraps the same read of the
    /// collector's list in its critical section.
    /// </summary>
    public static uint LogPacketListSize(LogPacketList* e)
    {
        return (uint)*(int*)((byte*)e + 8);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool LogPacketListIsEmpty(LogPacketList* e)
    {
        return *(int*)((byte*)e + 8) == 0;
    }

    /// <summary>
    /// Vector layout: first element at 4, one past the last element at 8, end of storage at 12,
    /// with 8 bytes per packet. When storage exists, the packets in [first, last) are destroyed
    /// before the block is deleted. All three pointers are then zeroed, so size and capacity report
    /// 0 and a repeat call skips the delete.
    /// </summary>
    public static void LogPacketVectorReset(PacketVector* e)
    {
        CQMSL_Async_LogPacket* first = *(CQMSL_Async_LogPacket**)((byte*)e + 4);
        if (first != null)
        {
            std._Nonscalar_ptr_iterator_tag tag = new std._Nonscalar_ptr_iterator_tag();
            // The vector itself is passed as the allocator argument.
            DestroyPacketsCore(first, *(CQMSL_Async_LogPacket**)((byte*)e + 8), (PacketAllocator*)e, tag);
            delete(*(CQMSL_Async_LogPacket**)((byte*)e + 4));
        }
        *(int*)((byte*)e + 4) = 0;
        *(int*)((byte*)e + 8) = 0;
        *(int*)((byte*)e + 12) = 0;
    }

    /// <summary>
    /// List nodes hold next at 0, prev at 4 and the 8-byte packet at 8.
    /// </summary>
    public static CQMSL_Async_LogPacket* LogPacketConstIteratorValue(LogPacketList.const_iterator* e)
    {
        return (CQMSL_Async_LogPacket*)(*(byte**)e + 8);
    }

    [SpecialName]
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool LogPacketConstIteratorNotEquals(LogPacketList.const_iterator* e, LogPacketList.const_iterator* _Right)
    {
        return *(byte**)e != *(byte**)_Right;
    }

    public static CQMSL_Async_LogPacket* LogPacketNodeValue(std.LogPacketListTypes._Node* _Pnode)
    {
        return (CQMSL_Async_LogPacket*)((byte*)_Pnode + 8);
    }

    public static LogPacketList.iterator* LogPacketListBegin(LogPacketList* e, LogPacketList.iterator* h)
    {
        *(int*)h = *(int*)((byte*)e + 4);
        return h;
    }

    public static void LogPacketAllocatorFree(PacketAllocator* e, CQMSL_Async_LogPacket* _Ptr, uint __unnamed001)
    {
        delete(_Ptr);
    }

    /// <summary>
    /// Each packet takes 8 bytes, so a _Count of 4 requests 32 bytes.
    /// </summary>
    public static CQMSL_Async_LogPacket* LogPacketAllocatorAllocate(PacketAllocator* e, uint _Count)
    {
        return (CQMSL_Async_LogPacket*)Module.@new(_Count << 3);
    }

    /// <summary>
    /// Capacity is the byte span from first to end of storage divided by 8: first 0x1000 and end
    /// 0x1040 give 0x40 &gt;&gt; 3 = 8. A null first pointer means there is no storage, and the
    /// result is 0.
    /// </summary>
    public static uint LogPacketVectorCapacity(PacketVector* e)
    {
        byte* first = *(byte**)((byte*)e + 4);
        if (first == null)
        {
            return 0;
        }
        else
        {
            int result = (int)(*(byte**)((byte*)e + 12) - first) >> 3;
            return (uint)result;
        }
    }

    /// <summary>
    /// Begin and end iterators just copy the first and last pointers.
    /// </summary>
    public static PacketVector.iterator* LogPacketVectorBegin(PacketVector* e, PacketVector.iterator* h)
    {
        *(int*)h = *(int*)((byte*)e + 4);
        return h;
    }

    public static PacketVector.iterator* LogPacketVectorEnd(PacketVector* e, PacketVector.iterator* h)
    {
        *(int*)h = *(int*)((byte*)e + 8);
        return h;
    }

    /// <summary>
    /// Size uses the last pointer at offset 8: first 0x1000 and last 0x1018 give 24 bytes, so 3
    /// packets.
    /// </summary>
    public static uint LogPacketVectorSize(PacketVector* e)
    {
        byte* first = *(byte**)((byte*)e + 4);
        if (first == null)
        {
            return 0;
        }
        else
        {
            int result = (int)(*(byte**)((byte*)e + 8) - first) >> 3;
            return (uint)result;
        }
    }

    public static uint LogPacketVectorMaxSize(PacketVector* e)
    {
        return 0x1FFFFFFF;
    }

    /// <summary>
    /// Only destroys the packets in [_First, _Last) through DestroyPacketsCore. No storage is freed
    /// and the vector's three pointers stay unchanged.
    /// </summary>
    public static void LogPacketVectorAssign(PacketVector* e, CQMSL_Async_LogPacket* _First, CQMSL_Async_LogPacket* _Last)
    {
        std._Nonscalar_ptr_iterator_tag tag = new std._Nonscalar_ptr_iterator_tag();
        DestroyPacketsCore(_First, _Last, (PacketAllocator*)e, tag);
    }

    /// <summary>
    /// Runs the same teardown as LogPacketVectorReset.
    /// </summary>
    public static void LogPacketVectorRelease(PacketVector* e)
    {
        CQMSL_Async_LogPacket* first = *(CQMSL_Async_LogPacket**)((byte*)e + 4);
        if (first != null)
        {
            std._Nonscalar_ptr_iterator_tag tag = new std._Nonscalar_ptr_iterator_tag();
            DestroyPacketsCore(first, *(CQMSL_Async_LogPacket**)((byte*)e + 8), (PacketAllocator*)e, tag);
            delete(*(CQMSL_Async_LogPacket**)((byte*)e + 4));
        }
        *(int*)((byte*)e + 4) = 0;
        *(int*)((byte*)e + 8) = 0;
        *(int*)((byte*)e + 12) = 0;
    }

    /// <summary>
    /// Hands the _Count elements starting at _Ptr to UninitializedFillPacketsCore and returns the address just past them.
    /// For a _Count of 3, that is _Ptr plus 24 bytes.
    /// </summary>
    public static CQMSL_Async_LogPacket* LogPacketVectorFillInsert(PacketVector* e, CQMSL_Async_LogPacket* _Ptr, uint _Count, CQMSL_Async_LogPacket* _Val)
    {
        std._Nonscalar_ptr_iterator_tag tag = new std._Nonscalar_ptr_iterator_tag();
        UninitializedFillPacketsCore(_Ptr, _Count, _Val, (PacketAllocator*)e, tag);
        return (CQMSL_Async_LogPacket*)((byte*)_Ptr + _Count * 8);
    }

    [SpecialName]
    public static LogPacketList.const_iterator* LogPacketConstIteratorFromNode(LogPacketList.const_iterator* e, std.LogPacketListTypes._Node* _Pnode)
    {
        *(std.LogPacketListTypes._Node**)e = _Pnode;
        return e;
    }

    [SpecialName]
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool LogPacketConstIteratorEquals(LogPacketList.const_iterator* e, LogPacketList.const_iterator* _Right)
    {
        return *(byte**)e == *(byte**)_Right;
    }

    public static std.LogPacketListTypes._Node* LogPacketConstIteratorNode(LogPacketList.const_iterator* e)
    {
        return *(std.LogPacketListTypes._Node**)e;
    }

    [SpecialName]
    public static LogPacketList.iterator* LogPacketIteratorFromNode(LogPacketList.iterator* e, std.LogPacketListTypes._Node* _Pnode)
    {
        *(std.LogPacketListTypes._Node**)e = _Pnode;
        return e;
    }

    public static uint LogPacketAllocatorMaxSize(PacketAllocator* e)
    {
        return 0x1FFFFFFF;
    }

    [SpecialName]
    public static PacketVector.iterator* LogPacketVectorIteratorFromPtr(PacketVector.iterator* e, CQMSL_Async_LogPacket* _Ptr)
    {
        *(CQMSL_Async_LogPacket**)e = _Ptr;
        return e;
    }

    public static uint LogPacketListMaxSize(LogPacketList* e)
    {
        return 0x1FFFFFFF;
    }

    /// <summary>
    /// Moves by whole packets because the offset is scaled by 8, so an _Off of -2 steps back 16
    /// bytes.
    /// </summary>
    public static PacketVector.iterator* LogPacketVectorIteratorAdvance(PacketVector.iterator* e, int _Off)
    {
        *(byte**)e = *(byte**)e + (_Off << 3);
        return e;
    }

    [SpecialName]
    public static PacketVector.const_iterator* LogPacketVectorConstIteratorFromPtr(PacketVector.const_iterator* e, CQMSL_Async_LogPacket* _Ptr)
    {
        *(CQMSL_Async_LogPacket**)e = _Ptr;
        return e;
    }

    /// <summary>
    /// The byte difference is shifted right by 3 as a signed int, so the sign survives: if e is 16
    /// bytes before _Right, the result is -2.
    /// </summary>
    public static int LogPacketVectorConstIteratorDistance(PacketVector.const_iterator* e, PacketVector.const_iterator* _Right)
    {
        return (int)(*(byte**)e - *(byte**)_Right) >> 3;
    }

    /// <summary>
    /// The links are stored as given, but the packet at byte 8 is built by CopyConstructPacket, so
    /// that routine decides how the packet's contents are duplicated.
    /// </summary>
    [SpecialName]
    public static std.LogPacketListTypes._Node* LogPacketNodeConstruct(std.LogPacketListTypes._Node* e, std.LogPacketListTypes._Node* _Nextarg, std.LogPacketListTypes._Node* _Prevarg, CQMSL_Async_LogPacket* _Myvalarg)
    {
        *(std.LogPacketListTypes._Node**)e = _Nextarg;
        *(std.LogPacketListTypes._Node**)((byte*)e + 4) = _Prevarg;
        CopyConstructPacket((CQMSL_Async_LogPacket*)((byte*)e + 8), _Myvalarg);
        return e;
    }

    /// <summary>
    /// Passes [_First, _Last) and the raw storage at _Ptr to UninitializedCopyPackets, with the
    /// vector as the allocator, and returns that routine's result.
    /// </summary>
    public static CQMSL_Async_LogPacket* LogPacketVectorRangeInsert(PacketVector* e, PacketVector.iterator _First, PacketVector.iterator _Last, CQMSL_Async_LogPacket* _Ptr)
    {
        return UninitializedCopyPackets(_First, _Last, _Ptr, (PacketAllocator*)e);
    }

    public static CQMSL_Async_LogPacket* LogPacketAllocateCount(uint _Count, CQMSL_Async_LogPacket* __unnamed001)
    {
        return (CQMSL_Async_LogPacket*)Module.@new(_Count << 3);
    }

    /// <summary>
    /// Free-function form of the destruction LogPacketVectorAssign performs, taking an explicit
    /// allocator.
    /// </summary>
    public static void LogPacketRangeDestroy(CQMSL_Async_LogPacket* _First, CQMSL_Async_LogPacket* _Last, PacketAllocator* _Al)
    {
        std._Nonscalar_ptr_iterator_tag tag = new std._Nonscalar_ptr_iterator_tag();
        DestroyPacketsCore(_First, _Last, _Al, tag);
    }

    /// <summary>
    /// Hands _First, _Count and _Val to UninitializedFillPacketsCore with the nonscalar tag. Unlike
    /// LogPacketVectorFillInsert, it returns no end address.
    /// </summary>
    public static void LogPacketFillRange(CQMSL_Async_LogPacket* _First, uint _Count, CQMSL_Async_LogPacket* _Val, PacketAllocator* _Al)
    {
        std._Nonscalar_ptr_iterator_tag tag = new std._Nonscalar_ptr_iterator_tag();
        UninitializedFillPacketsCore(_First, _Count, _Val, _Al, tag);
    }
}
