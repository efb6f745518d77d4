/*
 * Holds a file entry's position, full path and name; Header joins Index and FileName, so 3 and
 * "a.cs" give "3 a.cs".
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace RazorSourceGenerator.ViewModel
{
    public class FileModel
    {
        public int Index { get; set; }
        public string FullPath { get; set; }
        public string FileName { get; set; }
        public string Header
        {
            get { return string.Format("{0} {1}", Index, FileName); }
        }
    }
}
