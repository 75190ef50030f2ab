/*
 * Checks a firmware file before use: it must be under 100000 bytes, have extension exactly .bin,
 * and contain a fixed text marker. Validate runs the checks in that order, stops at the first
 * failure and records it in LastError. A passing call leaves LastError as it was.
 */
using System;
using System.IO;

namespace TelviTix.Device.Bootloader
{
    /// <summary>
    /// The values are distinct bits, but each failing check stores one value alone.
    /// </summary>
    public enum FileValidatorError
    {
        NoError = 0,
        Extension = 1,
        Size = 2,
        Content = 4
    }

    class FileValidator
    {
        protected FileValidatorError _lastError;

        public FileValidatorError LastError
        {
            get { return _lastError; }
        }

        protected bool ValidateSize(string filename)
        {
            var info = new System.IO.FileInfo(filename);
            if (info.Length < 100000)
            {
                return true;
            }
            _lastError = FileValidatorError.Size;
            return false;
        }

        protected bool ValidateContent(string filename)
        {
            StreamReader sr = new StreamReader(filename);
            var content = sr.ReadToEnd();
            sr.Close();
            if (content.Contains("      PRIRETIA       "))
            {
                return true;
            }

            _lastError = FileValidatorError.Content;
            return false;
        }

        protected bool ValidateExtension(string filename)
        {
            var info = new System.IO.FileInfo(filename);
            // The comparison is case-sensitive, so .BIN fails.
            if (info.Extension == ".bin")
            {
                return true;
            }

            _lastError = FileValidatorError.Extension;
            return false;
        }

        public bool Validate(string filename)
        {
            return ValidateSize(filename) &&
                   ValidateExtension(filename) &&
                   ValidateContent(filename);
        }
    }
}
