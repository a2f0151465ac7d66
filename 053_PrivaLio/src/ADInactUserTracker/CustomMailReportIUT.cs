/*
 * Parses a mail report template into a subject, opening text, column titles, per-row cell
 * templates, a footer and the list of <tag> names the cells use. The template comes either from a
 * file path or from template text, which is first written to a temporary file beside the entry
 * assembly. Both readers make three passes over the file. The first counts lines and looks for
 * %endsubject%, the second gathers the subject and opening text up to the first table tag, and the
 * third gathers header columns, row cells and footer. TokenizeTagString splits tag arguments on
 * commas and Analyse_PropNames pulls the <name> placeholders out of the row cells. Results are
 * read through read-only properties after construction.
 */
using System;
using System.IO;
using System.Collections;

namespace PrivaLio.ADInactUserTracker
{
    public class CustomMailReportIUT
    {
        /// <summary>
        /// Set when the template has no lines, or when parsing leaves the tag list, the header
        /// columns or the row cells null.
        /// </summary>
        public bool flgEmptyReportFile;
        /// <summary>
        /// Records which path the constructor took: true means the argument was a file path, false
        /// means it was the template text itself.
        /// </summary>
        public bool flgProgramFullVersion;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string[] mPropNames;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string[] mParseColumnsHeader;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string[] mParseColumnsBody;
        //поля/свойства для тэгов(не нужно проверять на null")
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string mSubject = string.Empty;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string mBegReport = string.Empty;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string mFooter = string.Empty;
        /// <summary>
        /// Only ever assigned string.Empty in this class.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string mEndReport = string.Empty;

        /// <summary>
        /// Parsing runs right away. Any exception from reading or parsing is swallowed and clears
        /// subject, header and footer, while the array fields keep whatever value they had when it
        /// was thrown.
        /// </summary>
        public CustomMailReportIUT(string fileNameorRepTemplate, bool bParse)
        {
            try
            {
                flgProgramFullVersion = bParse;
                //для полной версии берем из файла
                if (bParse)
                {
                    Open_CustomMailReportFile(fileNameorRepTemplate);
                }
                else
                {
                    Open_CustomMailReportStr(fileNameorRepTemplate);
                }
            }
            catch (Exception)
            { 
                mSubject = string.Empty;
                mBegReport = string.Empty;
                mFooter = string.Empty;
            }
        }
#region свойства для обработки тэгов

        /// <summary>
        /// The array properties return the stored instances themselves, so a caller that writes
        /// into them changes this object's data.
        /// </summary>
        public string[] PropNames
        {
            get { return this.mPropNames; }
        }

        public string[] ParseColumnsHeader
        {
            get { return this.mParseColumnsHeader; }
        }

        public string[] ParseColumnsBody
        {
            get { return this.mParseColumnsBody; }
        }

        public string Subject
        {
            get { return this.mSubject; }
        }

        /// <summary>
        /// Text found between the subject and the first table tag, with each collected line ending
        /// in CRLF.
        /// </summary>
        public string Header
        {
            get { return this.mBegReport; }
        }

        /// <summary>
        /// Every line after the row line, each ending in CRLF and with %msp_computerName% already
        /// replaced.
        /// </summary>
        public string Footer
        {
            get { return this.mFooter; }
        }

        public string EndReport
        {
            get { return this.mEndReport; }
        }

#endregion

#region FUNCTIONS FOR READING FROM FILE

        //для полной версии
        private void Open_CustomMailReportFile(string fileName)
        {
            // The first of three passes only counts lines and notes whether %endsubject% appears
            // anywhere. A file with zero lines skips the other passes and gets empty results.
            flgEmptyReportFile = false;
            string temp;
            StreamReader reader = File.OpenText(fileName);
            temp = string.Empty;

            bool beforeColHeader = true;
            bool subject = false;
            bool startsubject = true;

            bool sectionBody = false;
            bool endsubject = false;

            int nMemCount = 0;
            while ((temp = reader.ReadLine()) != null)
            {
                nMemCount++;
                if (temp.Contains("%endsubject%"))
                {
                    endsubject = true;
                }
            }
            reader.Close();
            if (nMemCount == 0)
                flgEmptyReportFile = true;
            if (!flgEmptyReportFile)
            {
                // The second pass builds the subject and the opening report text, and stops at the
                // first table tag line.
                reader = File.OpenText(fileName);

                //наполнение субъекта и начала отчета
                while ((temp = reader.ReadLine()) != null)
                {
                    //встечен субъект
                    if (temp.IndexOf("%subject%") != -1)
                    {
                        // Only the first line containing %subject% sets mSubject, taking that line
                        // from its ninth character on. Any later %subject% line is skipped and
                        // adds nothing to the header.
                        if (startsubject)
                        {
                            //обрезаем 8 символов, так как исключим %subject%
                            mSubject = temp.Substring(8);
                            startsubject = false;
                            // Subject mode is entered only if the first pass saw %endsubject%
                            // somewhere. In that mode the following lines go to the header up to
                            // the %endsubject% line; without the marker, lines take the ordinary
                            // header path.
                            if (endsubject)
                                subject = true;
                        }
                    }
                    else
                    {
                        // Outside subject mode, each line is appended with CRLF until a line
                        // holding either table tag ends the pass. Both tags are tested because
                        // "%parse column row%" does not contain the text "%parse column%".
                        if (subject)
                        {
                            //закончили читать субъект
                            if (!temp.Contains("%endsubject%"))
                                mBegReport = mBegReport + temp + "\r\n";
                            else
                            {
                                // On the %endsubject% line, the part before the marker is appended
                                // without a line break and subject mode ends; later lines continue
                                // through the ordinary header path.
                                mBegReport += temp.Substring(0, temp.IndexOf("%endsubject%"));
                                mBegReport += temp.Substring((temp.IndexOf("%endsubject%") + 7));
                                subject = false;
                            }
                        }
                        else
                        {
                            //дошли до %parse column%
                            if (temp.Contains("%parse column%") || temp.Contains("%parse column row%"))
                                break;
                            //читаем начало отчета
                            mBegReport = mBegReport + temp + "\r\n";
                        }
                    }
                }
                reader.Close();

                // The third pass starts over from the top. Lines before the %parse column% line
                // were handled by the second pass and are ignored here.
                reader = File.OpenText(fileName);
                //наполняем тело отчета + заголовок таблицы
                //читаем снова и наполняем остальное
                while ((temp = reader.ReadLine()) != null)
                {
                    //встечен PARSE COLUMN
                    //разбираем тэг и заполняем заголовки колонок отчета
                    if (beforeColHeader)
                    {
                        //обрезаем 14 символов, так как исключим %parse column%
                        if (temp.Contains("%parse column%"))
                        {
                            // Everything after the 14-character %parse column% tag on that line is
                            // split into header titles; only the first such line counts.
                            mParseColumnsHeader = TokenizeTagString(temp.Substring(temp.IndexOf("%parse column%") + 14));
                            beforeColHeader = false;
                            sectionBody = true;
                        }
                    }
                    else
                    {
                        // Lines between the header line and the row line are ignored.
                        if (sectionBody)
                        {
                            //читаем колонки строки отчета
                            if (temp.Contains("%parse column row%"))
                            {
                                // The text after the row tag becomes the cell templates; from the
                                // next line on, every remaining line belongs to the footer.
                                mParseColumnsBody = TokenizeTagString(temp.Substring(temp.IndexOf("%parse column row%") + 13));
                                sectionBody = false;
                            }
                        }
                        else
                        {
                            //читаем окончание отчета
                            if (temp.Contains("%msp_computerName%"))
                            {
                                // Replace substitutes AD_Utils.GetServer() for every occurrence of
                                // the placeholder on the line.
                                mFooter += temp.Replace("%msp_computerName%", AD_Utils.GetServer());
                            }
                            else
                                mFooter += temp;
                            mFooter += "\r\n";
                        }
                    }
                }
                reader.Close();

                //проверка на совпадение колонок заголовка и значений
                if (mParseColumnsBody.Length != mParseColumnsHeader.Length)
                {
                    // When the header and row counts differ, the shorter array is padded with
                    // empty strings up to the longer length. Example: 3 titles and 2 cells turn
                    // the cells into [c0, c1, ""], and that empty cell later adds
                    // ParseColumnRowEmpty to mPropNames.
                    if (mParseColumnsHeader.Length > mParseColumnsBody.Length)
                    {
                        string[] tempbody = new string[mParseColumnsHeader.Length];
                        for (int i = 0; i < mParseColumnsBody.Length; i++)
                            tempbody[i] = mParseColumnsBody[i];
                        // This bound equals mParseColumnsHeader.Length, so only the new tail slots
                        // are filled.
                        for (int i = mParseColumnsBody.Length; i < mParseColumnsBody.Length + (mParseColumnsHeader.Length - mParseColumnsBody.Length); i++)
                            tempbody[i] = string.Empty;
                        mParseColumnsBody = tempbody;
                    }
                    else
                    {
                        string[] tempheader = new string[mParseColumnsBody.Length];
                        for (int i = 0; i < mParseColumnsHeader.Length; i++)
                            tempheader[i] = mParseColumnsHeader[i];
                        for (int i = mParseColumnsHeader.Length; i < mParseColumnsHeader.Length + (mParseColumnsBody.Length - mParseColumnsHeader.Length); i++)
                            tempheader[i] = string.Empty;
                        mParseColumnsHeader = tempheader;
                    }
                }

                //Формируем массив тэгов
                this.mPropNames = Analyse_PropNames(mParseColumnsBody);
                // A null from Analyse_PropNames means no tags and no empty cells were found; an
                // empty array replaces it and the template is flagged as empty.
                if (this.mPropNames == null)
                {
                    mPropNames = new string[0];
                    flgEmptyReportFile = true;
                }
                if (this.mParseColumnsHeader == null)
                {
                    mParseColumnsHeader = new string[0];
                    flgEmptyReportFile = true;
                }
                if (this.mParseColumnsBody == null)
                {
                    mParseColumnsBody = new string[0];
                    flgEmptyReportFile = true;
                }

            }
            else
            {
                // A template with no lines yields empty arrays and strings rather than nulls.
                mPropNames = new string[0];
                mParseColumnsHeader = new string[0];
                mParseColumnsBody = new string[0];
                mSubject = string.Empty;
                mBegReport = string.Empty;
                mFooter = string.Empty;
                mEndReport = string.Empty;
            }
        }

        /// <summary>
        /// Writes the template text to TempInactiveUserNtfTemplate.txt and runs the same three
        /// passes as Open_CustomMailReportFile over that file, then deletes it. Unlike the file
        /// reader, it does not pad the header and row arrays to the same length.
        /// </summary>
        private void Open_CustomMailReportStr(string sRepTemplate)
        {
            string temp;
            // The temporary file goes in the entry assembly's directory, falling back to the
            // calling and then the executing assembly when there is no entry assembly.
            System.Reflection.Assembly entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
            if (entryAssembly == null)
            {
                entryAssembly = System.Reflection.Assembly.GetCallingAssembly();
                if (entryAssembly == null)
                {
                    entryAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                }
            }

            string fileName = string.Empty;
            string oldfileName = string.Empty;
            // The directory comes from cutting the module file name off Location. If Location does
            // not end with that name, the directory stays empty and Path.Combine yields a bare
            // file name, resolved against the current directory.
            if (entryAssembly.Location.EndsWith(entryAssembly.ManifestModule.Name))
            {
                //получаем каталог программы 
                int tSize = entryAssembly.Location.LastIndexOf(entryAssembly.ManifestModule.Name);
                oldfileName = entryAssembly.Location.Remove(tSize, entryAssembly.ManifestModule.Name.Length);
            }

            fileName = Path.Combine(oldfileName, "TempInactiveUserNtfTemplate.txt");
            // File.CreateText overwrites any existing file of that name.
            StreamWriter writer = File.CreateText(fileName);
            writer.Write(sRepTemplate);
            writer.Close();


            // From here the line counting, subject, header, column and footer passes match
            // Open_CustomMailReportFile step for step.
            flgEmptyReportFile = false;

            StreamReader reader = File.OpenText(fileName);
            temp = string.Empty;

            bool beforeColHeader = true;
            bool subject = false;
            bool startsubject = true;

            bool sectionBody = false;
            bool endsubject = false;

            int nMemCount = 0;
            while ((temp = reader.ReadLine()) != null)
            {
                nMemCount++;
                if (temp.Contains("%endsubject%"))
                {
                    endsubject = true;
                }
            }
            reader.Close();
            if (nMemCount == 0)
                flgEmptyReportFile = true;
            if (!flgEmptyReportFile)
            {
                reader = File.OpenText(fileName);

                //наполнение субъекта и начала отчета
                while ((temp = reader.ReadLine()) != null)
                {
                    //встечен субъект
                    if (temp.IndexOf("%subject%") != -1)
                    {
                        if (startsubject)
                        {
                            //обрезаем 8 символов, так как исключим %subject%
                            mSubject = temp.Substring(8);
                            startsubject = false;
                            if (endsubject)
                                subject = true;
                        }
                    }
                    else
                    {
                        if (subject)
                        {
                            //закончили читать субъект
                            if (!temp.Contains("%endsubject%"))
                                mBegReport = mBegReport + temp + "\r\n";
                            else
                            {
                                mBegReport += temp.Substring(0, temp.IndexOf("%endsubject%"));
                                mBegReport += temp.Substring((temp.IndexOf("%endsubject%") + 7));
                                subject = false;
                            }
                        }
                        else
                        {
                            //дошли до %parse column%
                            if (temp.Contains("%parse column%") || temp.Contains("%parse column row%"))
                                break;
                            //читаем начало отчета
                            mBegReport = mBegReport + temp + "\r\n";
                        }
                    }
                }
                reader.Close();

                // As in the file reader, this pass ignores everything before the %parse column%
                // line.
                reader = File.OpenText(fileName);
                //наполняем тело отчета + заголовок таблицы
                //читаем снова и наполняем остальное
                while ((temp = reader.ReadLine()) != null)
                {
                    //встечен PARSE COLUMN
                    if (beforeColHeader)
                    {
                        //разбираем тэг и заполняем заголовки колонок отчета
                        //обрезаем 14 символов, так как исключим %parse column%
                        if (temp.Contains("%parse column%"))
                        {
                            mParseColumnsHeader = TokenizeTagString(temp.Substring(temp.IndexOf("%parse column%") + 14));
                            beforeColHeader = false;
                            sectionBody = true;
                        }
                    }
                    else
                    {
                        if (sectionBody)
                        {
                            //читаем колонки строки отчета
                            if (temp.Contains("%parse column row%"))
                            {
                                mParseColumnsBody = TokenizeTagString(temp.Substring(temp.IndexOf("%parse column row%") + 13));
                                sectionBody = false;
                            }
                        }
                        else
                        {
                            //читаем окончание отчета
                            if (temp.Contains("%msp_computerName%"))
                            {
                                // Each occurrence of the computer-name placeholder is replaced by
                                // AD_Utils.GetServer(), just as in the file reader.
                                mFooter += temp.Replace("%msp_computerName%", AD_Utils.GetServer());
                            }
                            else
                                mFooter += temp;
                            mFooter += "\r\n";
                        }
                    }
                }
                reader.Close();

                // Tag names come from the row cells exactly as tokenized. With no padding step, a
                // row shorter than the header adds no ParseColumnRowEmpty entry.
                mPropNames = Analyse_PropNames(mParseColumnsBody);
                if (mPropNames == null)
                {
                    mPropNames = new string[0];
                    flgEmptyReportFile = true;
                }
                if (mParseColumnsHeader == null)
                {
                    mParseColumnsHeader = new string[0];
                    flgEmptyReportFile = true;
                }
                if (mParseColumnsBody == null)
                {
                    mParseColumnsBody = new string[0];
                    flgEmptyReportFile = true;
                }
            }
            else
            {
                mPropNames = new string[0];
                mParseColumnsHeader = new string[0];
                mParseColumnsBody = new string[0];
                mSubject = string.Empty;
                mBegReport = string.Empty;
                mFooter = string.Empty;
                mEndReport = string.Empty;
            }
            // The temporary file is removed after both the empty and the non-empty template paths.
            File.Delete(fileName);
        }
        #endregion

        #region Parsing functions

        /// <summary>
        /// Splits a tag's argument text on commas and keeps spaces as written. A comma counts as
        /// text while a backslash marker is pending, two backslashes in a row give one literal
        /// backslash, and other characters are copied as is. Empty middle tokens are kept but an
        /// empty last token is dropped: "A,,B," gives ["A", "", "B"] and "," gives [""]. Returns
        /// null for null or empty input, or when no token results.
        /// </summary>
        private string[] TokenizeTagString(string pString)
        {
            string strTemp = string.Empty;
            int index, i;
            char prevElem = ' ';
            index = 0;

            ArrayList strings = new ArrayList();

            if (!string.IsNullOrEmpty(pString))
            {
                foreach (char elem in pString)
                {
                    index++;
                    switch (elem)
                    {
                        case ',':
                            if (prevElem != '\\')
                            {
                                strings.Add(strTemp);
                                // pString is cut past the consumed comma and index is reset, so
                                // index stays relative to the shortened string. The foreach keeps
                                // walking the original characters because it captured the string
                                // it started with.
                                pString = pString.Remove(0, index);
                                strTemp = string.Empty;

                                prevElem = ' ';
                                index = 0;
                            }
                            else
                            {
                                strTemp += elem;
                                prevElem = ' ';
                            }
                            break;
                        case '\\':
                            if (prevElem == '\\')
                            {
                                strTemp += elem;
                                prevElem = ' ';
                            }
                            else
                            {
                                prevElem = elem;
                                // When pString goes on past this backslash, the marker stays
                                // pending only if the character two places after it is also a
                                // backslash; otherwise it is cleared here.
                                if (pString.Length >= (index + 1))
                                {
                                    if (pString[index + 1] == '\\')
                                    {
                                        break;
                                    }
                                    prevElem = ' ';
                                }
                            }
                            break;
                        default:
                            strTemp += elem;
                            break;
                    }
                }
                // A last token is added only if it holds text, which is why a trailing comma adds
                // no empty entry.
                if (strTemp != string.Empty)
                {
                    strings.Add(strTemp);
                }

                if (strings.Count != 0)
                {
                    // ArrayList.ToArray returns object[], so each item is cast back to string.
                    object[] tempArray = strings.ToArray();
                    string[] arReturn = new string[tempArray.Length];

                    i = 0;

                    foreach (object i_tempArray in tempArray)
                    {
                        arReturn[i] = (string)i_tempArray;
                        i++;
                    }
                    return arReturn;
                }
                return null;
            }
            else
			{
				return null;
			}
        }

        /// <summary>
        /// Collects placeholder names from the row cells. Example: cells ["&lt;Name&gt;
        /// (&lt;Login&gt;)", "&lt;Name&gt;", ""] give ["Name", "Login", "ParseColumnRowEmpty"].
        /// Returns null when the input is null or nothing was collected.
        /// </summary>
        private string[] Analyse_PropNames(string[] _tmpStr)
        {
            if (_tmpStr != null)
            {
                string str;
                ArrayList arr;
                int i;
                string tempStr = string.Empty;
                str = string.Empty;
                arr = new ArrayList();

                foreach (string ts in _tmpStr)
                {
                    str = ts;
                    // Each loop takes the text between the first '<' and the first '>' and
                    // continues after that '>'. Names are de-duplicated across all cells and kept
                    // in first-seen order.
                    while (str.Contains("<"))
                    {
                        int num1 = str.IndexOf("<");
                        if (num1 == -1)
                            break;
                        int num2 = str.IndexOf(">");
                        if (num2 == -1)
                            break;
                        tempStr = str.Substring(num1 + 1, num2 - num1 - 1);
                        if (str.Length >= num2 + 1)
                        {
                            str = str.Substring(num2 + 1);
                        }
                        else
                        {
                            str = string.Empty;
                        }
                        if (!arr.Contains(tempStr))
                        {
                            arr.Add(tempStr);
                        }
                    }
                    // An empty cell adds ParseColumnRowEmpty each time with no duplicate check, so
                    // two empty cells produce two entries.
                    if (ts == string.Empty)
                    {
                        arr.Add("ParseColumnRowEmpty");
                    }
                }
                if (arr.Count != 0)
                {
                    string[] arrReturn = new string[arr.Count];

                    i = 0;

                    foreach (string value in arr)
                    {
                        arrReturn[i] = value;
                        i++;
                    }
                    return arrReturn;
                }
            }
            return null;
        }
        #endregion
    }
}
