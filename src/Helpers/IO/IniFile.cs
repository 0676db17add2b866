/*
 * Reads and writes Windows INI-style files through the kernel32 private profile functions, always
 * passing the absolute path held in _path. IniFile provides the whole-file operations: listing
 * sections, dumping one section, and reading, writing and deleting keys. INISection fixes a
 * section name on top of an IniFile and forwards every call to it. Nothing is cached, so each call
 * goes back to the file on disk.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Helpers.IO
{
    public class IniFile
    {
        /// <summary>
        /// Made absolute in the constructor because the profile functions look up a bare file name
        /// in the Windows directory rather than the current one, so a relative name would point
        /// somewhere else.
        /// </summary>
        string _path;

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern long WritePrivateProfileString(string Section, string Key, string Value, string FilePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern int GetPrivateProfileString(string Section, string Key, string Default, StringBuilder RetVal, int Size, string FilePath);

        /// <summary>
        /// These two use the ANSI entry points and fill a byte buffer, which is why GetSections and
        /// GetSectionContent decode the bytes with Encoding.Default.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileSectionNamesA")]
        private static extern int GetSectionNamesList(byte[] lpszReturnBuffer, int Size, string FilePath);

        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileSectionA")]
        private static extern int GetPrivateProfileSection(string SectionName, byte[] lpszReturnBuffer, int Size, string FilePath);
   
        // PUBLIC METHODS

        public IniFile(string IniPath)
        {
            _path = new FileInfo(IniPath).FullName;
        }

        public string Path
        {
            get { return _path; }
        }

        public bool FileExists
        {
            get
            {
                return File.Exists(_path);
            }
        }

        public INISection Section(string name)
        {
            return new INISection(this, name);
        }

        public List<string> GetSections()
        {
            Trace.WriteLine("reading from: " + _path);

            // The API writes the names separated by single nulls, and the unused tail of the
            // zeroed buffer is nulls too. Splitting on '\0' and dropping the empty pieces
            // therefore leaves just the names, so "a\0b\0\0\0..." gives [a, b]. At most 10240
            // bytes of names are read.
            byte[] returnBuffer = new byte[10240];
            GetSectionNamesList(returnBuffer, returnBuffer.Length, _path);
            var list = Encoding.Default.GetString(returnBuffer);

            var results = new List<string>();
            String[] tmp = list.Split(new char[] { '\0' });

            foreach (String entry in tmp)
            {
                if (entry != String.Empty)
                {
                    results.Add(entry);
                }
            }

            return results;
        }

        public Dictionary<string, string> GetSectionContent(string sectionName)
        {
            Trace.WriteLine("reading from: " + _path);
   
            byte[] returnBuffer = new byte[20480];
            GetPrivateProfileSection(sectionName, returnBuffer, returnBuffer.Length, _path);
            var section = Encoding.Default.GetString(returnBuffer);

            var results = new Dictionary<string, string>();
            String[] tmp = section.Split(new char[] { '\0' });

            int index;
            foreach (String entry in tmp)
            {
                if (entry != String.Empty)
                {
                    // The entry is split at the first '=' only, so "path=a=b" maps key path to
                    // "a=b". A line with no '=' maps to an empty value. A key name that appears
                    // twice makes Dictionary.Add throw ArgumentException.
                    index = entry.IndexOf('=');

                    if (index > -1)
                    {
                        results.Add(entry.Substring(0, index), entry.Substring(index + 1));
                    }
                    else
                    {
                        results.Add(entry, "");
                    }

                }
            }
            return results;
        }

        public string Read(string Key, string Section)
        {
            var RetVal = new StringBuilder(4096);
            // Because the default is empty, a missing key and a key with an empty value both come
            // back as "". Values longer than the 4096-character buffer are cut short.
            GetPrivateProfileString(Section, Key, "", RetVal, 4096, _path);
            return RetVal.ToString();
        }

        public void Write(string Key, string Value, string Section)
        {
            WritePrivateProfileString(Section, Key, Value, _path);
        }

        public void DeleteKey(string Key, string Section)
        {
            // Passing a null value makes WritePrivateProfileString remove the key.
            Write(Key, null, Section);
        }

        public void DeleteSection(string Section)
        {
            // Passing a null key makes WritePrivateProfileString remove the whole section together
            // with all its keys.
            Write(null, null, Section);
        }

        public bool KeyExists(string Key, string Section)
        {
            // This relies on Read's empty default, so a key that is present but has an empty value
            // counts as missing.
            return Read(Key, Section).Length > 0;
        }
    }

    /// <summary>
    /// A lightweight view that pairs an IniFile with one section name; it holds no data of its own.
    /// </summary>
    public class INISection
    {
        IniFile _file;
        string _section;

        public INISection(IniFile file, string sectionName)
        {
            _file = file;
            _section = sectionName;
        }

        public string Read(string key) { return _file.Read(key, _section); }
        public void Write(string key, string value) { _file.Write(key, value, _section); }
        public void Delete(string key) { _file.DeleteKey(key, _section); }
        public bool KeyExists(string key) { return _file.KeyExists(key, _section); }
        public Dictionary<string,string> Contents() { return _file.GetSectionContent(_section); }
        public string Name { get { return _section; } }

    } 
}   
