/*
 * Wraps NetServerEnum at information level 101, with no server or domain name and a server-type
 * filter. Each SERVER_INFO_101 is copied out of the native buffer before the buffer is freed.
 * GetServerNameList reduces the result to the sv101_name of each entry.
 */
using FSCRLib.ClusterManagement.Wrapper;
using FSCRLib.ServerAnalysis;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace FSCRLib.ClusterManagement
{
  [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
  internal static class RapApi
  {
    public static ICollection<SERVER_INFO_101> GetServerList(Sv101Types svTypes)
    {
      int num1 = 0;
      int totalEntries = 0;
      List<SERVER_INFO_101> serverInfo101List = new List<SERVER_INFO_101>();
      // Repeats while fewer entries were read than the reported total and the last call read some.
      do
      {
        IntPtr bufptr;
        int num2 = NativeMethods.NetServerEnum((string) null, 101, out bufptr, -1, ref num1, ref totalEntries, svTypes, (string) null, IntPtr.Zero);
        // The call is accepted when it returns 0 or 234, or when it read any entries. Any other
        // code is thrown as a Win32Exception.
        if (num2 == 0 || num2 == 234 || num1 > 0)
        {
          IntPtr ptr = bufptr;
          try
          {
            for (int index = 0; index < num1; ++index)
            {
              SERVER_INFO_101 structure = (SERVER_INFO_101) Marshal.PtrToStructure(ptr, typeof (SERVER_INFO_101));
              // Advances past one marshaled structure per entry. The buffer is freed in finally
              // even if marshaling throws.
              ptr = (IntPtr) ((long) ptr + (long) Marshal.SizeOf<SERVER_INFO_101>(structure));
              serverInfo101List.Add(structure);
            }
          }
          finally
          {
            NativeMethods.NetApiBufferFree(bufptr);
          }
        }
        else
          throw new System.ComponentModel.Win32Exception(num2);
      }
      while (num1 < totalEntries && num1 != 0);
      return (ICollection<SERVER_INFO_101>) serverInfo101List;
    }

    public static ICollection<string> GetServerNameList(Sv101Types svTypes)
    {
      List<string> stringList = new List<string>();
      foreach (SERVER_INFO_101 serverInfo101 in RapApi.GetServerList(svTypes))
        stringList.Add(serverInfo101.sv101_name);
      return (ICollection<string>) stringList;
    }
  }
}
