/*
 * Wraps native command-dispatcher, phone-logging, log-packet and band-calculation functions in
 * managed classes. QMSL_CommandCenter fetches a dispatcher pointer once in its constructor and
 * passes it as the first argument to every command and NV method, so those calls all act through
 * that one dispatcher. Its log-code and text-logging methods instead fetch a phone handle on each
 * call. CAsyncDispatcher and CFTMLogDispatcher each keep one lazily created instance in a static
 * field and raise .NET events that carry a packet size and a raw byte pointer. CManagedBandHelper
 * keeps no state and forwards each query to a static band-handler function.
 */
using System;
using System.Collections;
using static Module;

namespace QDART.QMSL_CommandCenter
{
    public unsafe partial class QMSL_CommandCenter
    {
        /// <summary>
        /// Set once in the constructor and never reassigned, so every dispatcher call made through
        /// one instance uses the same pointer.
        /// </summary>
        CCommandDispacher* m_pCmdDispatcher;
        CSingleLogPacketManager* m_pLogPktMngr;

        /// <summary>
        /// Both pointers come from static getter functions, so construction takes no arguments.
        /// </summary>
        public QMSL_CommandCenter()
        {
            // Get Command dispacher instance.
            this.m_pCmdDispatcher = CCommandDispacher.QMSL_GetCmdDispacher();

            this.m_pLogPktMngr = CSingleLogPacketManager.QMSL_GetSingleLogPacketManager();
        }

        /// <summary>
        /// Returns the dispatcher's byte result unchanged; APIExists, the AddParam family and Reset
        /// follow the same pattern of passing m_pCmdDispatcher first.
        /// </summary>
        public byte APICall(string apiName)
        {
            return CCommandDispacher.QMSL_CmdDispatcher_APICall(m_pCmdDispatcher, apiName);
        }
        public byte APIExists(string apiName)
        {
            return CCommandDispacher.QMSL_CmdDispatcher_APIExists(m_pCmdDispatcher, apiName);
        }
        /// <summary>
        /// The C# type of param picks which native AddParam overload runs, so a value's width and
        /// signedness decide the call: sbyte, byte, uint, int, ushort, short, double and string
        /// each reach their own overload.
        /// </summary>
        public byte AddParamChar(sbyte param)
        {
            return CCommandDispacher.QMSL_CmdDispatcher_AddParam(m_pCmdDispatcher, param);
        }
        public byte AddParamUnsignedChar(byte param)
        {
            return CCommandDispacher.QMSL_CmdDispatcher_AddParam(m_pCmdDispatcher, param);
        }
        public byte AddParamUnsignedInt(uint param)
        {
            return CCommandDispacher.QMSL_CmdDispatcher_AddParam(m_pCmdDispatcher, param);
        }
        public byte AddParamInt(int param)
        {
            return CCommandDispacher.QMSL_CmdDispatcher_AddParam(m_pCmdDispatcher, param);
        }
        public byte AddParamUnsignedShort(ushort param)
        {
            return CCommandDispacher.QMSL_CmdDispatcher_AddParam(m_pCmdDispatcher, param);
        }
        public byte AddParamShort(short param)
        {
            return CCommandDispacher.QMSL_CmdDispatcher_AddParam(m_pCmdDispatcher, param);
        }
        /// <summary>
        /// Takes the same uint type as AddParamUnsignedInt but calls the separate AddParamULong
        /// function, so the method name, not the value's type, chooses between the two.
        /// </summary>
        public byte AddParamUnsignedLong(uint param)
        {
            return CCommandDispacher.QMSL_CmdDispatcher_AddParamULong(m_pCmdDispatcher, param);
        }
        /// <summary>
        /// Takes int like AddParamInt but calls the separate AddParamLong function, so the choice
        /// is made by which method the caller uses.
        /// </summary>
        public byte AddParamLong(int param)
        {
            return CCommandDispacher.QMSL_CmdDispatcher_AddParamLong(m_pCmdDispatcher, param);
        }
        public byte AddParamDouble(double param)
        {
            return CCommandDispacher.QMSL_CmdDispatcher_AddParam(m_pCmdDispatcher, param);
        }
        public byte AddParamString(string param)
        {
            return CCommandDispacher.QMSL_CmdDispatcher_AddParam(m_pCmdDispatcher, param);
        }
        public byte Reset()
        {
            return CCommandDispacher.QMSL_CmdDispatcher_Reset(m_pCmdDispatcher);
        }

        /// <summary>
        /// The phone handle is fetched with GetPhoneHandle(true, 0) on each call rather than
        /// stored; the native bool is folded to 1 for true and 0 for false so the result matches
        /// the byte results of the dispatcher methods.
        /// </summary>
        public byte EnableLogCode(ushort log_code, byte equip_id)
        {
            return (QMSL_Ext_Enable_Log_Code(GetPhoneHandle(true, 0), log_code, equip_id) ? (byte)1 : (byte)0);
        }

        public byte ClearAllLogCodes(byte equip_id)
        {
            return (QMSL_Ext_Clear_All_Log_Codes(GetPhoneHandle(true, 0), equip_id) ? (byte)1 : (byte)0);
        }

        /// <summary>
        /// Three steps run in order on one phone handle: pass 0xFFFF to the mask call, set the
        /// output file name, then start asynchronous logging, so the name is in place before
        /// logging starts.
        /// </summary>
        public byte EnableTextLogging(string filename)
        {
            void* hPhone = GetPhoneHandle(true, 0);

            QMSL_TL_CTL_mask_enable_all(QMSL_Budget_Gold(), hPhone, 0xFFFF);
            QMSL_TL_CTL_Atom_set_async_filename(QMSL_Budget_Gold(), hPhone, filename);
            QMSL_TL_CTL_Atom_async_start(QMSL_Budget_Gold(), hPhone);

            return 1;
        }
        public byte DisableTextLogging()
        {
            void* hPhone = GetPhoneHandle(true, 0);

            // Stops the asynchronous logging before destroying its pipe, the reverse of the setup
            // order in EnableTextLogging.
            QMSL_TL_CTL_Atom_async_stop(QMSL_Budget_Gold(), hPhone);
            QMSL_TL_CTL_destroy_async_pipe(QMSL_Budget_Gold(), hPhone);
            return 1;
        }
        public uint GetNumAsyncTextLogs()
        {
            // Unlike the other logging methods this needs no phone handle; only the budget value
            // is passed.
            return QMSL_TL_CTL_Atom_async_get_num_messages(QMSL_Budget_Gold());
        }

        //get NV request and write NV request
        public byte NV_GetNVValueStringByNVID(int iNVID, sbyte* iNVValueStrBuffer, int* iSzOfStrBuffer, int iMapping, int iEncoding, int* iResultCode)
        {
            // The buffer size and result code are passed by pointer, so the native side may both
            // read and write them; the caller owns every buffer and must pass fixed or unmanaged
            // memory that stays valid for the call.
            return CCommandDispacher.QMSL_Cmd_NV_GetNVValueStringByNVID(m_pCmdDispatcher, iNVID,
                                iNVValueStrBuffer, iSzOfStrBuffer, iMapping, iEncoding, iResultCode);
        }

        /// <summary>
        /// The loaded count and result code go back through caller-owned pointers, as in the other
        /// NV load methods below.
        /// </summary>
        public byte NV_LoadNVDefinitionFile(string qcnPath, int* iNumOfNVItemValuesLoaded, int* iResultCode)
        {
            return CCommandDispacher.QMSL_Cmd_NV_LoadNVDefinitionFile(m_pCmdDispatcher, qcnPath,
                                iNumOfNVItemValuesLoaded, iResultCode);
        }

        public byte NV_LoadNVsFromMobile(int* iNumOfNVItemValuesLoaded, int* iResultCode)
        {
            return CCommandDispacher.QMSL_Cmd_NV_LoadNVsFromMobile(m_pCmdDispatcher,
                                iNumOfNVItemValuesLoaded, iResultCode);
        }

        public byte NV_LoadNVsFromQCN(string qcnPath, int* iNumOfNVItemValuesLoaded, int* iResultCode)
        {
            return CCommandDispacher.QMSL_Cmd_NV_LoadNVsFromQCN(m_pCmdDispatcher, qcnPath,
                                iNumOfNVItemValuesLoaded, iResultCode);
        }

        public byte NV_LoadNVsFromSource(string sNV_Src_XML_Path, int* piNumOfNVItemValuesLoaded, int* piResultCode)
        {
            return CCommandDispacher.QMSL_Cmd_NV_LoadNVsFromSource(m_pCmdDispatcher, sNV_Src_XML_Path,
                                piNumOfNVItemValuesLoaded, piResultCode);
        }

        /// <summary>
        /// Read and write filters are loaded through separate calls and cleared through separate
        /// calls further down.
        /// </summary>
        public byte NV_LoadReadFilter(string sFilter_XML_Path, int* iResultCode)
        {
            return CCommandDispacher.QMSL_Cmd_NV_LoadReadFilter(m_pCmdDispatcher, sFilter_XML_Path,
                                iResultCode);
        }

        public byte NV_LoadWriteFilter(string sFilter_XML_Path, int* iResultCode)
        {
            return CCommandDispacher.QMSL_Cmd_NV_LoadWriteFilter(m_pCmdDispatcher, sFilter_XML_Path,
                                iResultCode);
        }

        public byte NV_GetNumOfNVDefinition(int* iNumOfNVItemValuesLoaded)
        {
            return CCommandDispacher.QMSL_Cmd_NV_GetNumOfNVDefinition(m_pCmdDispatcher,
                                iNumOfNVItemValuesLoaded);
        }

        /// <summary>
        /// iSizeOfNVDef is passed by value, so the caller states the capacity of sNVDefinition but
        /// gets no size back through it, unlike the string-value getters that take the size by
        /// pointer.
        /// </summary>
        public byte NV_GetNVDefinitionByIndex(int iIndex, sbyte* sNVDefinition, int iSizeOfNVDef, int* iResultCode)
        {
            return CCommandDispacher.QMSL_Cmd_NV_GetNVDefinitionByIndex(m_pCmdDispatcher,
                                iIndex, sNVDefinition, iSizeOfNVDef, iResultCode);
        }

        public byte NV_GetNVValueStringByIndex(int iIndex, sbyte* iNVValueStrBuffer, int* iSzOfStrBuffer, int iMapping, int iEncoding, int* iResultCode)
        {
            return CCommandDispacher.QMSL_Cmd_NV_GetNVValueStringByIndex(m_pCmdDispatcher, iIndex,
                                iNVValueStrBuffer, iSzOfStrBuffer, iMapping, iEncoding, iResultCode);
        }

        public byte NV_GetNVValueByteStreamByIndex(int iIndex, byte* iNVValueBuffer, int* iSzOfBuffer, int* iResultCode)
        {
            return CCommandDispacher.QMSL_Cmd_NV_GetNVValueByteStreamByIndex(m_pCmdDispatcher, iIndex, iNVValueBuffer, iSzOfBuffer, iResultCode);
        }
        public byte NV_GetNVValueByteStreamByNVID(int iNVId, byte* iNVValueBuffer, int* iSzOfBuffer, int* iResultCode)
        {
            return CCommandDispacher.QMSL_Cmd_NV_GetNVValueByteStreamByNVID(m_pCmdDispatcher, iNVId, iNVValueBuffer, iSzOfBuffer, iResultCode);
        }
        /// <summary>
        /// The Set byte-stream methods take the buffer length by value, where the Get byte-stream
        /// methods take it by pointer.
        /// </summary>
        public byte NV_SetNVValueByteStreamByIndex(int iIndex, byte* iNVValueBuffer, int iSzOfBuffer, int* iResultCode)
        {
            return CCommandDispacher.QMSL_Cmd_NV_SetNVValueByteStreamByIndex(m_pCmdDispatcher, iIndex, iNVValueBuffer, iSzOfBuffer, iResultCode);
        }
        public byte NV_SetNVValueByteStreamByNVID(int iNVId, byte* iNVValueBuffer, int iSzOfBuffer, int* iResultCode)
        {
            return CCommandDispacher.QMSL_Cmd_NV_SetNVValueByteStreamByNVID(m_pCmdDispatcher, iNVId, iNVValueBuffer, iSzOfBuffer, iResultCode);
        }

        public byte NV_SetNVValueStringByIndex(int iIndex, sbyte* iNVValueStr, int iMapping, int iEncoding, int* iResultCode)
        {
            return CCommandDispacher.QMSL_Cmd_NV_SetNVValueStringByIndex(m_pCmdDispatcher, iIndex, iNVValueStr,
                                iMapping, iEncoding, iResultCode);
        }

        public byte NV_SetNVValueStringByNVID(int iNVId, sbyte* iNVValueStr, int iMapping, int iEncoding, int* iResultCode)
        {
            return CCommandDispacher.QMSL_Cmd_NV_SetNVValueStringByNVID(m_pCmdDispatcher, iNVId, iNVValueStr,
                                iMapping, iEncoding, iResultCode);
        }

        /// <summary>
        /// The caller's ArrayList object itself is handed over, not a copy, so anything added to it
        /// is visible through the caller's reference.
        /// </summary>
        public byte NV_GetAllEFSPathNames(ArrayList pArrayList)
        {
            return CCommandDispacher.QMSL_Cmd_NV_GetAllEFSPathNames(m_pCmdDispatcher, pArrayList);
        }
        public byte NV_GetNVDefinitionByEFSPath(string sEFSPath, sbyte* sNVDefinition, int iSizeOfNVDef, int* iResultCode)
        {
            return CCommandDispacher.QMSL_Cmd_NV_GetNVDefinitionByEFSPath(m_pCmdDispatcher, sEFSPath,
                                sNVDefinition, iSizeOfNVDef, iResultCode);
        }

        public byte NV_GetEFSValueStringByEFSPath(string sEFSPath, sbyte* iEFSValueStrBuffer, int* iSzOfStrBuffer, int Mapping, int iEncoding, int* iResult)
        {
            return CCommandDispacher.QMSL_Cmd_NV_GetEFSValueStringByEFSPath(m_pCmdDispatcher, sEFSPath,
                                iEFSValueStrBuffer, iSzOfStrBuffer, Mapping, iEncoding, iResult);
        }

        public byte NV_SetEFSValueStringByEFSPath(string sEFSPath, sbyte* iEFSValueStrBuffer, int Mapping, int iEncoding, int* iResult)
        {
            return CCommandDispacher.QMSL_Cmd_NV_SetEFSValueStringByEFSPath(m_pCmdDispatcher, sEFSPath,
                                iEFSValueStrBuffer, Mapping, iEncoding, iResult);
        }

        public byte NV_WriteEFSItemToMobile(string sEFSPath, int* iResultCode)
        {
            return CCommandDispacher.QMSL_Cmd_NV_WriteEFSItemToMobile(m_pCmdDispatcher,
                                sEFSPath, iResultCode);
        }

        /// <summary>
        /// Clears on the whole set take only the dispatcher; the per-item clears below add an index
        /// or NV id and a result code pointer.
        /// </summary>
        public byte NV_ClearNVDefinition()
        {
            return CCommandDispacher.QMSL_Cmd_NV_ClearNVDefinition(m_pCmdDispatcher);
        }

        public byte NV_ClearNVValues()
        {
            return CCommandDispacher.QMSL_Cmd_NV_ClearNVValues(m_pCmdDispatcher);
        }

        public byte NV_ClearNVValueByIndex(int iIndex, int* iResultCode)
        {
            return CCommandDispacher.QMSL_Cmd_NV_ClearNVValueByIndex(m_pCmdDispatcher, iIndex, iResultCode);
        }

        public byte NV_ClearNVValueByNVID(int iNVId, int* iResultCode)
        {
            return CCommandDispacher.QMSL_Cmd_NV_ClearNVValueByNVID(m_pCmdDispatcher, iNVId, iResultCode);
        }

        public byte NV_ClearReadFilters()
        {
            return CCommandDispacher.QMSL_Cmd_NV_ClearReadFilters(m_pCmdDispatcher);
        }

        public byte NV_ClearWriteFilters()
        {
            return CCommandDispacher.QMSL_Cmd_NV_ClearWriteFilters(m_pCmdDispatcher);
        }

        /// <summary>
        /// Three write targets exist: an XML path, a QCN file and the mobile; the two methods after
        /// WriteNVsToMobile narrow the mobile write to one item by index or NV id.
        /// </summary>
        public byte NV_WriteNVsToSource(string xmlPath, int* iResultCode)
        {
            return CCommandDispacher.QMSL_Cmd_NV_WriteNVsToSource(m_pCmdDispatcher, xmlPath,
                                iResultCode);
        }

        public byte NV_WriteNVsToQCN(string sQCN_Path, int* iResultCode)
        {
            return CCommandDispacher.QMSL_Cmd_NV_WriteNVsToQCN(m_pCmdDispatcher, sQCN_Path, iResultCode);
        }

        public byte NV_WriteNVsToMobile(int* iResultCode)
        {
            return CCommandDispacher.QMSL_Cmd_NV_WriteNVsToMobile(m_pCmdDispatcher, iResultCode);
        }

        public byte NV_WriteNVItemToMobileByIndex(int iIndex, int* iResultCode)
        {
            return CCommandDispacher.QMSL_Cmd_NV_WriteNVItemToMobileByIndex(m_pCmdDispatcher, iIndex,
                                iResultCode);
        }

        public byte NV_WriteNVItemToMobileByNVID(int iNVId, int* iResultCode)
        {
            return CCommandDispacher.QMSL_Cmd_NV_WriteNVItemToMobileByNVID(m_pCmdDispatcher, iNVId, iResultCode);
        }

        /// <summary>
        /// Takes no phone handle argument; the dispatcher is asked to take up its handle itself,
        /// and no status comes back to check.
        /// </summary>
        public void SetPhoneHandleForNVItemHandling()
        {
            CCommandDispacher.QMSL_SetPhoneHandleForNVItemHandling(this.m_pCmdDispatcher);
        }

        public void ResetPhoneHandleForNVItemHandling()
        {
            CCommandDispacher.QMSL_ResetPhoneHandleForNVItemHandling(this.m_pCmdDispatcher);
        }
    };

    /// <summary>
    /// Lazily created single instance that registers one native debug-log callback and passes each
    /// received packet on to subscribers of its event.
    /// </summary>
    public class CAsyncDispatcher
    {
        /// <summary>
        /// Holds the single instance that GetAsyncDispatcher returns and that the static
        /// QmslDebugLogReceived forwards to.
        /// </summary>
        private static CAsyncDispatcher m_pSelf = null;
        /// <summary>
        /// Keeping the delegate in a field of the instance referenced by the static m_pSelf keeps
        /// it reachable, so the garbage collector does not reclaim it while the native side holds
        /// the callback.
        /// </summary>
        unsafe AsyncMsgCB m_cbDelegate;

        /// <summary>
        /// Creates m_cbDelegate from QmslDebugLogReceived and registers it with the phone library
        /// as a debug-log callback.
        /// </summary>
        unsafe CAsyncDispatcher()
        {
            this.m_cbDelegate = new AsyncMsgCB(QmslDebugLogReceived);
            QLIB_AddDebugLogCallback(this.m_cbDelegate);
        }

        /// <summary>
        /// Creates the instance, and so registers the callback, only on the first call; later calls
        /// return the same object.
        /// </summary>
        public static CAsyncDispatcher GetAsyncDispatcher()
        {
            if (m_pSelf == null)
            {
                m_pSelf = new CAsyncDispatcher();
            }
            return m_pSelf;
        }

        /// <summary>
        /// Subscribers run synchronously on the calling thread, in the order they were added; with
        /// none attached the packet is dropped.
        /// </summary>
        public unsafe void OnQMSLDebugLogReceived(UInt16 packetSize, byte* data)
        {
            QMSLDebugLogReceivedEventArgs args = new QMSLDebugLogReceivedEventArgs((int)packetSize, data);
            if (QMSLDebugLogReceivedHandler != null)
            {
                QMSLDebugLogReceivedHandler(this, args);
            }
        }

        public void AddOnQMSLDebugLogReceived(QMSLDebugLogReceivedEventHandler handler)
        {
            this.QMSLDebugLogReceivedHandler += handler;
        }

        public void RemoveOnQMSLDebugLogReceived(QMSLDebugLogReceivedEventHandler handler)
        {
            this.QMSLDebugLogReceivedHandler -= handler;
        }

        public event QMSLDebugLogReceivedEventHandler QMSLDebugLogReceivedHandler;

        #region Referenced by native code
        /// <summary>
        /// The handle argument is ignored; the size and data go to the instance held in m_pSelf.
        /// </summary>
        public unsafe static void QmslDebugLogReceived(UInt16 packetSize, byte* data, IntPtr handle)
        {
            m_pSelf.OnQMSLDebugLogReceived(packetSize, data);
        }
        #endregion

        public delegate void QMSLDebugLogReceivedEventHandler(object sender, QMSLDebugLogReceivedEventArgs e);
    }

    /// <summary>
    /// Shared signature for the native callback: a 16-bit packet size, a pointer to the bytes, and
    /// a handle.
    /// </summary>
    internal unsafe delegate void AsyncMsgCB(UInt16 packetSize, byte* data, IntPtr handle);

    public partial class QMSLDebugLogReceivedEventArgs : EventArgs
    {
        public int packetSize;
        /// <summary>
        /// Raw pointer into the packet bytes, readable only as long as the buffer it points to.
        /// </summary>
        public unsafe byte* data;
        public String logString;
    }

    public class FTMLogReceivedEventArgs : EventArgs
    {
        public int packetSize;
        public unsafe byte* data;
        /// <summary>
        /// Stores the pointer itself, not a copy of the bytes, so handlers that keep the bytes must
        /// copy them while the buffer is still valid.
        /// </summary>
        public unsafe FTMLogReceivedEventArgs(int packetSize, byte* data)
        {
            this.packetSize = packetSize;
            this.data = data;
        }
    }

    public unsafe partial class CFTMLogDispatcher
    {
        // Member variables
        CFTMLogCollector* m_pLogCollector = null;
        /// <summary>
        /// Public, so callers can read it directly instead of through GetFTMLogDispatcher, in which
        /// case it may still be null.
        /// </summary>
        public static CFTMLogDispatcher m_pSelf = null;

        /// <summary>
        /// Allocates sizeof(CFTMLogCollector) bytes of native memory, then runs the collector's
        /// constructor function on it; the flag becomes true only after that call returns, so if it
        /// throws, the finally block frees the allocation and the exception propagates. A null
        /// allocation leaves m_pLogCollector null without running the constructor function.
        /// </summary>
        CFTMLogDispatcher()
        {
            CFTMLogCollector* pObj = (CFTMLogCollector*)CFTMLogCollector.operator_new((uint)sizeof(CFTMLogCollector));

            bool deref_returnEscape_try = false;
            try
            {
                if ((IntPtr)pObj != IntPtr.Zero)
                {
                    this.m_pLogCollector = pObj->CFTMLogCollector_CFTMLogCollector();
                    deref_returnEscape_try = true;
                }
                else
                {
                    this.m_pLogCollector = (CFTMLogCollector*)IntPtr.Zero;
                    deref_returnEscape_try = true;
                }
            }
            finally
            {
                if (deref_returnEscape_try == false)
                {
                    CFTMLogCollector.operator_delete((void*)pObj);
                }
            }
            return;
        }

        #region Public Method

        /// <summary>
        /// Lazy creation as in GetAsyncDispatcher; later calls reuse the same instance and its
        /// collector.
        /// </summary>
        public static CFTMLogDispatcher GetFTMLogDispatcher()
        {
            if (m_pSelf == null)
            {
                m_pSelf = new CFTMLogDispatcher();
            }
            return m_pSelf;
        }

        #region Referenced by native code
        /// <summary>
        /// Wraps size and pointer into event args and invokes subscribers in order; with no
        /// subscribers the packet is dropped.
        /// </summary>
        public void OnFTMLogReceived(UInt16 packetSize, byte* data)
        {
            FTMLogReceivedEventArgs args = new FTMLogReceivedEventArgs((int)packetSize, data);
            if (FTMLogReceivedHandler != null)
            {
                FTMLogReceivedHandler(this, args);
            }

        }

        public void AddOnFTMLogReceived(FTMLogReceivedEventHandler handler)
        {
            // Multicast add: adding the same handler twice makes it run twice per packet.
            this.FTMLogReceivedHandler += handler;
        }

        public void RemoveOnFTMLogReceived(FTMLogReceivedEventHandler handler)
        {
            // Removes the last matching subscription; removing a handler that was never added does
            // nothing.
            this.FTMLogReceivedHandler -= handler;
        }
        #endregion

        #endregion

        public event FTMLogReceivedEventHandler FTMLogReceivedHandler;

        public delegate void FTMLogReceivedEventHandler(object sender, FTMLogReceivedEventArgs e);
    }
}

namespace QDART.bandhelper
{
    /// <summary>
    /// Stateless wrapper: every method forwards its arguments to a static CBandHandler function and
    /// returns its result unchanged.
    /// </summary>
    public class CManagedBandHelper
    {
        #region BandHandler

        public CManagedBandHelper()
        { }

        /// <summary>
        /// Both frequency methods pass a fixed true as the third argument, so callers cannot choose
        /// the other setting.
        /// </summary>
        public double CalculateDLFrequency(int band, int channel)
        {
            return CBandHandler.QMSL_CalculateDLFrequencyInMHz(band, channel, true);
        }
        public double CalculateULFrequency(int band, int channel)
        {
            return CBandHandler.QMSL_CalculateULFrequencyInMHz(band, channel, true);
        }
        public bool IsValidChannel(int band, int channel)
        {
            return CBandHandler.QMSL_IsValidChannel(band, channel);
        }
        /// <summary>
        /// Conversions in either direction go straight to the native mapping with no range check
        /// here, so any value reaches the native function as is.
        /// </summary>
        public int BandTypeToRFMode(int bandType)
        {
            return CBandHandler.QMSL_BandTypeToRFMode(bandType);
        }
        public int RFModeToBandType(int rfMode)
        {
            return CBandHandler.QMSL_RFModeToBandType(rfMode);
        }
        public int CalculateULChan(int band, int dlChan)
        {
            // Takes a downlink channel and returns an uplink channel for the band; CalculateDLChan
            // goes the other way.
            return CBandHandler.QMSL_CalculateULChan(band, dlChan);
        }
        public int CalculateDLChan(int band, int ulChan)
        {
            return CBandHandler.QMSL_CalculateDLChan(band, ulChan);
        }
        public double GetTurnaroundConstant(int band)
        {
            return CBandHandler.QMSL_GetTurnaroundConstant(band);
        }
        #endregion
    }
}
