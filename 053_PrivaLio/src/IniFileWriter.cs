/*
 * Static helpers for INI-style files that take two routes. One calls the Win32 private-profile
 * functions to read, write, delete and enumerate keys and sections. The other reads every line and
 * finds the "[section]" line by a whole-line, case-insensitive comparison. It treats the lines up
 * to the next line that starts with "[" and ends with "]" as the section body, matches keys by the
 * prefix startDelimiter + keyname + endDelimiter, and rewrites the whole file as UTF-16. Methods
 * that change a file first reset its attributes to Normal.
 */
using System.IO;



using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;


namespace PrivaLio
{
	public class IniFileWriter
	{
		/// <summary>
		/// CharSet.Auto binds the wide-character versions of these functions on Windows NT-family
		/// systems, which matches the char[] buffers.
		/// </summary>
		[DllImport("kernel32.dll", CharSet=CharSet.Auto)]
		protected static extern int GetPrivateProfileString( string lpAppName, string lpKeyName, string lpDefault, char[] lpReturnedString, uint nSize, string lpFileName);
		[DllImport("kernel32.dll", CharSet=CharSet.Auto)]
		protected static extern bool WritePrivateProfileString( string lpAppName, string lpKeyName, string lpString,	string lpFileName);
		[DllImport("kernel32.dll", CharSet=CharSet.Auto)]
		protected static extern uint GetPrivateProfileSection( string lpAppName, char[] lpReturnedString, uint nSize, string lpFileName);
		[DllImport("kernel32.dll", CharSet=CharSet.Auto)]
		protected static extern uint GetLastError();
		[DllImport("kernel32.dll", CharSet=CharSet.Auto)]
		protected static extern uint GetPrivateProfileSectionNames( char[] lpReturnedString, uint nSize, string lpFileName);

        static IniFileWriter()
        {
        }
		/// <summary>
		/// Resets attributes such as read-only so the following write is not refused; a missing
		/// file, directory or drive is ignored, while other exceptions reach the caller.
		/// </summary>
		static void FileNormalAttribute(string filename)
		{
			try
			{
				File.SetAttributes(filename,FileAttributes.Normal);
			}
			catch(DirectoryNotFoundException)
			{
			}
			catch(DriveNotFoundException)
			{
			}
			catch(FileNotFoundException)
			{
			}
		}

		/// <summary>
		/// Записывает значение в ini файл с указанными именем и секцией
		/// </summary>
		/// <param name="filename">Имя файла</param>
		/// <param name="section">Имя секции в ini файле</param>
		/// <param name="name">Имя параметра</param>
		/// <param name="value">Значение параметра</param>
		public static void WriteValue(string filename, string section, string name, string value)
		{
            FileNormalAttribute(filename);

			/////try to write 10 times if write failed due to network error(collision)
			bool ok = false;
			// The write runs as the loop's increment, after Sleep(0) yields the thread, so at most
			// 10 attempts are made; e.g. success on the third attempt sets ok, and the condition
			// then stops the loop.
			for(int i=0;!ok && i++ < 10;ok=WritePrivateProfileString(section, name, value, filename))
			{
				System.Threading.Thread.Sleep(0);
			}

			if(!ok)
			{
				// Reached only after all 10 attempts returned false.
				System.Diagnostics.Trace.TraceError("Not possible to write {0}. WinAPI Last Error is : {1}", filename , GetLastError());
			}
		}

		/// <summary>
		/// Читает значение из ini файла с указанным именем и по указанному пути
		/// </summary>
		/// <param name="filename">Имя ini файла</param>
		/// <param name="section">Имя секции, в которой содержится параметр</param>
		/// <param name="keyname">Имя параметра</param>
		/// <param name="defaultv">Значение по умочанию, возвращаемое, если параметр в файле не найден</param>
		/// <returns>Значение параметра</returns>
		public static string ReadValue(string filename, string section, string keyname, string defaultv)
		{
			// Values longer than the 512-character buffer come back truncated by the API.
			char[] buff = new char[512];
			string value = defaultv;
			int size = 0;

			//try 10 times
			for(int i=0;i++ < 10;)
			{
				System.Threading.Thread.Sleep(0);
				size = GetPrivateProfileString(section, keyname, defaultv, buff, (uint)buff.Length, filename);
				// size counts the copied characters without the terminating null.
				value = new string(buff,0,size);
				if ( value != defaultv )
				{
					break;
				}
			}

			return value;
		}

		/// <summary>
		/// Returns a string array of sections in specified ini file
		/// </summary>
		public static string[] EnumSections(string filename)
		{
			ArrayList alSections = new ArrayList();
			char[] cBuffer = new char[65536];
			// The API fills the buffer with null-terminated names plus a final null and returns
			// the count without that last null; each null closes a name, so "A\0BC\0\0" with a
			// result of 5 yields "A" and "BC".
			uint nResult = GetPrivateProfileSectionNames(cBuffer, (uint)cBuffer.Length, filename);

			string sValue = string.Empty;

			for(uint i=0; i < nResult; i++)
			{
				if(cBuffer[i] != 0x0)
					sValue += cBuffer[i].ToString();
				else
				{
					alSections.Add(sValue);
					sValue = string.Empty;
				}
			}

			string[] aSections = new string[alSections.Count];
			alSections.CopyTo(aSections);
			return aSections;
		}

		/// <summary>
		/// Returns a string array of values in specified ini file
		/// </summary>
		public static string[] EnumValues(string filename, string section)
		{

			ArrayList alKeys = new ArrayList();
			char[] cBuffer = new char[65536];
			// Entries arrive as null-separated "key=value" strings; only the text before the first
			// '=' is kept, so "a=1\0b=2\0" gives "a" and "b", and an entry without '=' is kept
			// whole.
			uint nResult = GetPrivateProfileSection(section, cBuffer, (uint)cBuffer.Length, filename);
			string sValue = string.Empty;
			for(uint i=0; i < nResult; i++)
			{
				if(cBuffer[i] != 0x0)
				{
					sValue += cBuffer[i].ToString();
				}
                else
				{
					int nEqIdx = sValue.IndexOf('=');
					if(nEqIdx != -1)
                        sValue = sValue.Remove(nEqIdx);
					alKeys.Add(sValue);
					sValue = string.Empty;
				}
			}

			string[] aKeys = new string[alKeys.Count];
			alKeys.CopyTo(aKeys);
			return aKeys;

		}

        /// <summary>
        /// Returns the raw section body with blank and comment lines included, or an empty array
        /// when the file, its directory or the section is missing.
        /// </summary>
        public static string[] EnumValuesInf(string filename, string section)
        {
            string[] filecontent = null;
            System.Diagnostics.Trace.TraceInformation("Error during file reading: " + filename);
            try
            {
                filecontent = File.ReadAllLines(filename);
            }
            catch(DirectoryNotFoundException)
            {
                return new string[0];
            }
            catch (FileNotFoundException)
            {
                return new string[0];
            }
            string secDelimStart = "[";
            string secDelimEnd = "]";
            string sec = secDelimStart + section + secDelimEnd;
            int startIndex = -1;
            int endIndex = 0;
            // Finds the header, then stops endIndex at the next header line; if none follows,
            // endIndex ends at the line count.
            for (; endIndex < filecontent.Length; ++endIndex)
            {
                if (startIndex == -1)
                {
                    if (string.Compare(filecontent[endIndex], sec, StringComparison.CurrentCultureIgnoreCase) == 0)
                        startIndex = endIndex;
                }
                else
                {
                    if (filecontent[endIndex].StartsWith(secDelimStart) && filecontent[endIndex].EndsWith(secDelimEnd))
                        break;
                }
            }
            if (startIndex == -1)
            {
                return new string[0];
            }
            // Example: a header at index 2 and the next header at 5 give 2 lines, indexes 3 and 4,
            // with both headers left out.
            int size = endIndex - startIndex - 1;
            var res = new string[size];
            System.Array.Copy(filecontent, startIndex + 1, res, 0, size);
            return res;
        }

        /// <summary>
        /// value is the complete line to store; keyname and the delimiters only locate an existing
        /// line, e.g. an empty start and "=" as the end match lines starting with "Name=". A
        /// missing file or directory starts from an empty list.
        /// </summary>
        public static void WriteValueInf(string filename, string section, string keyname, string value, string startDelimiter, string endDelimiter)
        {
            string[] filecontent = default;
            FileNormalAttribute(filename);
            try
            {
                filecontent = File.ReadAllLines(filename);
            }
            catch (DirectoryNotFoundException)
            {
                filecontent = new string[0];
            }
            catch (FileNotFoundException)
            {
                filecontent = new string[0];
            }
            string secDelimStart = "[";
            string secDelimEnd = "]";
            string sec = secDelimStart + section + secDelimEnd;
            bool secValid = false;
            bool needToAdd = true;
            for (int i = 0; i < filecontent.Length; ++i)
            {
                if (!secValid)
                {
                    if (string.Compare(filecontent[i], sec, StringComparison.CurrentCultureIgnoreCase) == 0)
                        secValid = true;
                }
                else
                {
                    // This test runs before the header test, so the first matching line in the
                    // section is replaced in place.
                    if (filecontent[i].StartsWith(startDelimiter + keyname + endDelimiter))
                    {
                        filecontent[i] = value;
                        needToAdd = false;
                        break;
                    }
                    else
                        if (filecontent[i].StartsWith(secDelimStart) && filecontent[i].EndsWith(secDelimEnd))
                    {
                        // The section ended before any match, so the value goes just before the
                        // next header, e.g. "[A]","x=1","[B]" becomes "[A]","x=1",value,"[B]".
                        string[] tmp = new string[filecontent.Length + 1];
                        System.Array.Copy(filecontent, 0, tmp, 0, i);
                        tmp[i] = value;
                        System.Array.Copy(filecontent, i, tmp, i + 1, filecontent.Length - i);
                        filecontent = tmp;
                        needToAdd = false;
                        break;

                    }
                }
            }
            // No header matched anywhere, so the header is appended and the value follows it
            // below.
            if (!secValid)
            {
                string[] tmp1 = new string[filecontent.Length + 1];
                System.Array.Copy(filecontent, 0, tmp1, 0, filecontent.Length);
                tmp1[filecontent.Length] = secDelimStart + section + secDelimEnd;
                filecontent = tmp1;
            }
            // Also true when the section was found but ran to the end of the file, so the value is
            // appended there.
            if (needToAdd)
            {
                string[] tmp1 = new string[filecontent.Length + 1];
                System.Array.Copy(filecontent, 0, tmp1, 0, filecontent.Length);
                tmp1[filecontent.Length] = value;
                filecontent = tmp1;
            }
            // The whole file is rewritten as UTF-16 little-endian, whatever its previous encoding.
            File.WriteAllLines(filename, filecontent, System.Text.Encoding.Unicode);
        }

        /// <summary>
        /// Removes the header and its body up to the next header; a file without the section is
        /// left untouched, and a missing file makes ReadAllLines throw.
        /// </summary>
        public static void DeleteSection(string filename, string section)
        {
            FileNormalAttribute(filename);
            string[] filecontent = File.ReadAllLines(filename);
            string secDelimStart = "[";
            string secDelimEnd = "]";
            string sec = secDelimStart + section + secDelimEnd;
            int startIndex = -1;
            int endIndex = 0;
            for (; endIndex < filecontent.Length; ++endIndex)
            {
                if (startIndex == -1)
                {
                    if (string.Compare(filecontent[endIndex], sec, StringComparison.CurrentCultureIgnoreCase) == 0)
                        startIndex = endIndex;
                }
                else
                {
                    if (filecontent[endIndex].StartsWith(secDelimStart) && filecontent[endIndex].EndsWith(secDelimEnd))
                        break;
                }
            }
            if (startIndex != -1)
            {
                // size includes the header line, so a header at 2 and the next header at 5 remove
                // indexes 2 to 4.
                int size = endIndex - startIndex;
                string[] tmp = new string[filecontent.Length - size];
                int counter = 0;
                for (int i = 0; i < filecontent.Length; ++i)
                {
                    if (i < startIndex || i >= endIndex)
                        tmp[counter++] = filecontent[i];
                }
                File.WriteAllLines(filename, tmp, System.Text.Encoding.Unicode);
            }
        }

        public static void DeleteValue(string filename, string section, string keyname)
        {
            FileNormalAttribute(filename);
            // A null lpString tells the API to delete the key, leaving the rest of the section in
            // place.
            WritePrivateProfileString(section, keyname, null, filename);
        }

        /// <summary>
        /// Removes only the first line in the section that starts with the key prefix; the header
        /// check comes first, so the search stops at the section's end, and a missing file makes
        /// ReadAllLines throw.
        /// </summary>
        public static void DeleteValueInf(string filename, string section, string keyname, string startDelimiter, string endDelimiter)
        {
            FileNormalAttribute(filename);
            string[] filecontent = File.ReadAllLines(filename);
            string secDelimStart = "[";
            string secDelimEnd = "]";
            string sec = secDelimStart + section + secDelimEnd;
            bool secValid = false;
            int index = -1;
            for (int i = 0; i < filecontent.Length; ++i)
            {
                if (!secValid)
                {
                    if (string.Compare(filecontent[i], sec, StringComparison.CurrentCultureIgnoreCase) == 0)
                        secValid = true;
                }
                else
                {
                    if (filecontent[i].StartsWith(secDelimStart) && filecontent[i].EndsWith(secDelimEnd))
                        break;
                    if (filecontent[i].StartsWith(startDelimiter + keyname + endDelimiter))
                    {
                        index = i;
                        break;
                    }
                }
            }
            if (index != -1)
            {
                string[] tmp = new string[filecontent.Length - 1];
                int counter = 0;
                for (int i = 0; i < filecontent.Length; ++i)
                {
                    if (i != index)
                        tmp[counter++] = filecontent[i];
                }
                File.WriteAllLines(filename, tmp, System.Text.Encoding.Unicode);
            }
        }

        /// <summary>
        /// Returns the whole matching line with the key prefix included, so callers must strip it;
        /// an empty string comes back when the file, the section or the key is not found.
        /// </summary>
        public static string ReadValueInf(string filename, string section, string keyname, string startDelimiter, string endDelimiter)
        {
            string[] filecontent = default;
            try
            {
                filecontent = File.ReadAllLines(filename);
            }
            catch (DirectoryNotFoundException)
            {
                return string.Empty;
            }
            catch (FileNotFoundException)
            {
                return string.Empty;
            }

            string secDelimStart = "[";
            string secDelimEnd = "]";
            string sec = secDelimStart + section + secDelimEnd;

            bool secValid = false;

            for (int i = 0; i < filecontent.Length; ++i)
            {
                if (!secValid)
                {
                    if (string.Compare(filecontent[i], sec, StringComparison.CurrentCultureIgnoreCase) == 0)
                        secValid = true;
                }
                else
                {
                    if (filecontent[i].StartsWith(secDelimStart) && filecontent[i].EndsWith(secDelimEnd))
                        break;
                    if (filecontent[i].StartsWith(startDelimiter + keyname + endDelimiter))
                        return filecontent[i];
                }
            }
            return string.Empty;
        }

	}
}
