/*
 * Declares DataLayer.dll entry points for a named storage instance. They create or open the
 * instance, group store and delete operations under a group context handle, and read nodes back in
 * arrays the caller sizes. Strings cross as UTF-16 because of CharSet.Unicode. Node counts are
 * IntPtr so they match a pointer-sized native integer.
 */
using System;
using System.Runtime.InteropServices;
using Ellavan.AuditCore;

namespace Ellavan.AuditCore.Internal.StorageAPI
{
    internal static class NativeMethods
    {
        //#################################################################################################################
        //STORAGE INTERFACE (STORAGE PROVIDER AS SERVER)
        //#################################################################################################################

        [DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
        public static extern int StgCreateStorage(
            string sStorageType,
            ACNodeHandle hStorageConfiguration,
            string sStorageInstanceName,
            bool bAllowOpenExisting,
            out ComponentBaseHandle phStg);

        /// <summary>
        /// Unlike StgCreateStorage, this call passes no storage type or configuration, only the
        /// instance name.
        /// </summary>
        [DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
        public static extern int StgOpenStorageInstance(
            string sStorageInstanceName,
            out ComponentBaseHandle phStg);

        [DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
        public static extern int StgCreateOperationsGroup(
            ComponentBaseHandle hStg,
            out ComponentBaseHandle phGroupContext);

        [DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
        public static extern int StgFinalizeOperationsGroup(
            ComponentBaseHandle hStg,
            ComponentBaseHandle hGroupContext);


        /// <summary>
        /// parNodes holds native node pointers and nNodesCount gives its length. For example,
        /// storing three nodes passes a three-element array with new IntPtr(3).
        /// </summary>
        [DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
        public static extern int StgStoreData(
            ComponentBaseHandle hStg,
            ComponentBaseHandle hGroupContext,
            EnumStoreMode eMode,
            IntPtr[] parNodes,
            IntPtr nNodesCount);

        [DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
        public static extern int StgDeleteData(
            ComponentBaseHandle hStg,
            ComponentBaseHandle hGroupContext,
            ACNodeHandle hDataFilter);



        /// <summary>
        /// The caller allocates parNodes with at least nMaxNodesCount slots. [Out] copies the
        /// native results back into that array, and pnNodesCount reports how many entries were
        /// filled. For example, a 100-slot array may come back with 40.
        /// </summary>
        [DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
        public static extern int StgRetrieveData(
            ComponentBaseHandle hStg,
            ACNodeHandle hDataFilter,
            [Optional] out ComponentBaseHandle ppRetrievalContext,
            [Out] IntPtr[] parNodes,
            IntPtr nMaxNodesCount,
            out IntPtr pnNodesCount);

        /// <summary>
        /// Takes the retrieval context handle that StgRetrieveData returned through
        /// ppRetrievalContext, along with the same caller-sized array and count parameters.
        /// </summary>
        [DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
        public static extern int StgRetrieveNextData(
            ComponentBaseHandle hStg,
            ComponentBaseHandle pRetrievalContext,
            [Out] IntPtr[] parNodes,
            IntPtr nMaxNodesCount,
            out IntPtr pnNodesCount);

    }
}
