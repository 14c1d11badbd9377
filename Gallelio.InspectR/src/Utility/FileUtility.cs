using System;
using System.IO;

namespace Gallelio.InspectR.Utility
{
    public static class FileUtility
    {
        /// <summary>
        /// Returns false instead of throwing when the file cannot be deleted; a missing file counts
        /// as deleted.
        /// </summary>
        public static bool TryDelete(string path)
        {
            try
            {
                File.Delete(path);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(nameof(FileUtility), $"Unable to delete file \"{path}\": {ex.Message}");
                return false;
            }
        }
    }
}
