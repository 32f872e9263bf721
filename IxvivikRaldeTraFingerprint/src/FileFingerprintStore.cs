/*
 * Keeps fingerprint templates as one file each in a configured directory. The Id, finger type and
 * quality go into the file name, and the template bytes are the file contents. Lookups by Id find
 * a file by name prefix and parse the name back into a FingerprintData. The nested enumerator
 * walks a snapshot of matching names and reads one file per step. The static constructor requires
 * that a license was verified before the type is first used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ixvivik.RaldeTra.Fingerprint
{
    public class FileFingerprintStore : IFingerprintStore
    {
        #region CONFIG
        public FileFingerprintStoreConfig Config;
        #endregion CONFIG

        #region CONSTRUCTORS
        /// <summary>
        /// Runs once, before the type is first used. If no license was verified, callers get the
        /// exception wrapped in a TypeInitializationException, and the type then stays unusable.
        /// </summary>
        static FileFingerprintStore()
        {
            RaldeTraLib.VerifyLicenseDetails();
        }

        public FileFingerprintStore(FileFingerprintStoreConfig Config)
        {
            this.Config = Config;

            if (!Directory.Exists(Config.FingerprintStoreDirectory))
                Directory.CreateDirectory(Config.FingerprintStoreDirectory);
        }

        #endregion CONSTRUCTORS

        #region STORE FUNCTIONS
        public bool SaveFingerprint(IFingerprint Fingerprint)
        {
            try
            {
                var Filename = GetFingerprintFilename(Fingerprint);

                // Only a file with exactly the same name is replaced; a file for the same Id with
                // another type or quality stays beside the new one.
                if (File.Exists(Filename))
                    File.Delete(Filename);

                File.WriteAllBytes(Filename, Fingerprint.TemplateBytes);
            }
            catch (Exception e)
            {
                throw e;
            }
            return true;
        }

        public IFingerprint GetFingerprint(string Id)
        {
            try
            {
                var Filename = GetFingerprintFilenameById(Id);

                if (Filename != null && File.Exists(Filename))
                {
                    return ReadFingerprintFile(Filename);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return null;
        }
        public bool DeleteFingerprint(string Id)
        {
            try
            {
                var Filename = GetFingerprintFilenameById(Id);

                if (Filename != null && File.Exists(Filename))
                {
                    File.Delete(Filename);
                    return true;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return false;
        }
        public bool FingerprintExists(string Id)
        {
            var Filename = GetFingerprintFilenameById(Id);
            // Existence is decided by the name lookup alone, without opening or parsing the file.
            return (Filename != null);
        }

        public IEnumerator<IFingerprint> GetFingerprintsEnumerator()
        {
            return new FileFingerprintStoreFingerprintEnumerator(this);
        }
        #endregion STORE FUNCTIONS

        #region PRIVATE FUNCTIONS
        protected string GetFingerprintFilename(IFingerprint Fingerprint)
        {
            // Example: directory "store", separator "_", Id "abc", FingerType 2 and Qaulity 80
            // give "store", the directory separator, then "abc_2_80", with no extension.
            return String.Format(@"{0}{5}{1}{2}{3}{2}{4}"
                , Config.FingerprintStoreDirectory
                , Fingerprint.Id
                , Config.FingerprintStoreFileFieldSeparator
                , (int)Fingerprint.FingerType
                , Fingerprint.Qaulity
                , Path.DirectorySeparatorChar
                );
        }
        protected string GetFingerprintFilenameById(string Id)
        {
            // The pattern matches any file whose name starts with the Id followed by the
            // separator; when several match, the first entry GetFiles returns is used.
            string[] Filenames = Directory.GetFiles(Config.FingerprintStoreDirectory, String.Format(@"{0}{1}*.*", Id, Config.FingerprintStoreFileFieldSeparator));

            if (Filenames.Count() > 0 && File.Exists(Filenames[0]))
            {
                return Filenames[0];
            }
            return null;
        }
        protected IFingerprint ReadFingerprintFile(string Filename)
        {
            // The names have no extension, so a dot in the id stays part of it.
            var FilenameWithoutExtention = Path.GetFileName(Filename);

            // Empty fields are dropped, so the three parts are the Id, the finger type number and
            // the quality; the template bytes come from the file contents.
            var FilenameParts = FilenameWithoutExtention.Split(new string[] { Config.FingerprintStoreFileFieldSeparator }, StringSplitOptions.RemoveEmptyEntries);

            return new FingerprintData()
            {
                Id = FilenameParts[0],
                FingerType = (FingerType)Convert.ToInt32(FilenameParts[1]),
                Qaulity = Convert.ToInt32(FilenameParts[2]),
                TemplateBytes = File.ReadAllBytes(Filename)
            };
        }
        #endregion PRIVATE FUNCTIONS

        #region ENUMERATOR
        /// <summary>
        /// Enumerates every file in the store directory named as a fingerprint (three fields joined
        /// by the separator), parsing one file per MoveNext call.
        /// </summary>
        protected class FileFingerprintStoreFingerprintEnumerator : IEnumerator<IFingerprint>
        {
            /// <summary>
            /// Negative sentinels mark positions outside the array; non-negative values index
            /// Filenames.
            /// </summary>
            protected const int BEFORE_START_INDEX = -1;
            protected const int AFTER_END_INDEX = -2;

            protected FileFingerprintStore FingerprintStore;
            protected string[] Filenames;
            protected int CurrentIndex = BEFORE_START_INDEX;
            protected IFingerprint CurrentFingerprint;

            #region CONSTRUCTORS
            public FileFingerprintStoreFingerprintEnumerator(FileFingerprintStore FingerprintStore)
            {
                this.FingerprintStore = FingerprintStore;
                string Separator = FingerprintStore.Config.FingerprintStoreFileFieldSeparator;
                // The names are read once here, so files added or removed later are not seen, and
                // Reset keeps this same list.
                Filenames = Directory.GetFiles(FingerprintStore.Config.FingerprintStoreDirectory, "*" + Separator + "*" + Separator + "*");

                Reset();
            }
            #endregion CONSTRUCTORS

            #region STANDARD IENUMERATOR INTERFACE
            public IFingerprint Current
            {
                get
                {
                    // CurrentFingerprint is null before the first MoveNext, after the end, and
                    // after Reset or Dispose.
                    if (CurrentFingerprint == null) throw new Exception("Enumerator currently has no position to return");
                    return CurrentFingerprint;
                }
            }

            public void Dispose()
            {
                Filenames = null;
                // Setting the after-end index makes later MoveNext calls return false without
                // touching the released array.
                CurrentIndex = AFTER_END_INDEX;
                CurrentFingerprint = null;
            }

            object System.Collections.IEnumerator.Current
            {
                get
                {
                    return this.Current;
                }
            }

            public bool MoveNext()
            {
                // Example with two files: -1 moves to 0 and returns true, then 0 moves to 1 and
                // returns true. Next, 1 becomes 2, which equals the count, so it turns into -2 and
                // returns false. After that, -2 stays put.
                if (CurrentIndex == BEFORE_START_INDEX)
                {
                    if (Filenames.Count() > 0) CurrentIndex = 0;
                    else CurrentIndex = AFTER_END_INDEX;
                }
                else if (CurrentIndex != AFTER_END_INDEX)
                {
                    CurrentIndex++;
                    if (Filenames.Count() == CurrentIndex)
                    {
                        CurrentIndex = AFTER_END_INDEX;
                    }
                }

                if (CurrentIndex >= 0)
                {
                    // Each step reads the file at this point, so a file deleted since the snapshot
                    // makes the read throw here.
                    CurrentFingerprint = FingerprintStore.ReadFingerprintFile(Filenames[CurrentIndex]);
                    return true;
                }

                CurrentFingerprint = null;
                return false;
            }

            public void Reset()
            {
                CurrentIndex = BEFORE_START_INDEX;
                CurrentFingerprint = null;
            }
            #endregion STANDARD IENUMERATOR INTERFACE
        }
        #endregion ENUMERATOR
    }
}
