/*
 * Reports every FsDetail as not multi-valued, whatever it holds.
 */
using System;
using FSCRLib.DatabaseManagement.NG;

namespace FSCRLib.EventAnalysis
{
    class NoMultiPropertyInfo : IPropertyInfo
    {
        public Boolean IsMulti(FsDetail item)
        {
            return false;
        }
    }
}
