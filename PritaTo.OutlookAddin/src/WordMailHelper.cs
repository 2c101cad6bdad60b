using PritaTo.Client.Common;
using PritaTo.OutlookAddin.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace PritaTo.OutlookAddin
{
    /// <summary>
    /// Keeps per-session state in static fields, so the template load attempt and the picture cache
    /// are shared by every caller in the process.
    /// </summary>
    static class WordMailHelper
    {
        /// <summary>
        /// Add the add-in's own template to the Word session
        /// </summary>
        static void LoadWordTemplate(dynamic wordApp)
        {
            if (_templateLoadedInWord)
            {
                return;
            }
            try
            {
                // Release existing template
                UnloadWordTemplate(wordApp);
                string templateFilePath = SaveToTempFile(Resources.PritaToWordMailHelperTemplate, "PritaToWordMailHelperTemplate.dot");
                wordApp.AddIns.Add(templateFilePath, true);
                // Set on failure as well as success, so a broken template load is logged once and
                // later buttons do not retry it.
                _templateLoadedInWord = true;
            }
            catch (Exception ex)
            {
                ErrorHandling.Log(ex);
                // Don't try to load the template again for this session
                _templateLoadedInWord = true;
            }
        }

        /// <summary>
        /// Unload the add-in's own Word template
        /// </summary>
        static void UnloadWordTemplate(dynamic wordApp)
        {
            try
            {
                if (wordApp != null)
                {
                    foreach (var addIn in wordApp.AddIns)
                    {
                        // Matching on the base name also catches copies whose hash suffix differs,
                        // so an older template is removed before the current one is added.
                        if (((string)addIn.Path).Contains("PritaToWordMailHelperTemplate"))
                        {
                            addIn.Delete();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandling.Log(ex);
            }
        }

        static bool _templateLoadedInWord;

        /// <summary>
        /// Save the given byte array in a file with the given extension in a temporary directory
        /// </summary>
        static string SaveToTempFile(byte[] data, string originalFileName)
        {
            // Generate a hash of the original file, to use it as a temp file suffix to avoid conflicting with other files of the same name.
            SHA1 sha1Hasher = new SHA1CryptoServiceProvider();
            byte[] hashBytes = sha1Hasher.ComputeHash(data);
            // Keeps only letters and digits of the Base64 text, dropping '+', '/' and '=' so the
            // hash is valid in a file name. The same bytes always give the same name, so the file
            // is reused across sessions.
            string predictableAlphanumericHash = string.Join("",
                Convert.ToBase64String(hashBytes).Where(c => char.IsLetterOrDigit(c)));
            string baseName = Path.GetFileNameWithoutExtension(originalFileName);
            string extension = Path.GetExtension(originalFileName);
            String filePath = Path.Combine(
                Path.GetTempPath(),
                baseName + predictableAlphanumericHash + extension);

            var finfo = new FileInfo(filePath);

            // Writes only when the file is missing or has the wrong length. A file of equal length
            // but different content is not rewritten, because the hash in the name already ties
            // the name to the content.
            if (finfo.Exists == false || finfo.Length != data.Length)
            {
                using (var fstream = new FileStream(filePath,
                    FileMode.Create,
                    FileAccess.Write))
                {
                    fstream.Write(data, 0, data.Length);
                }
            }

            return filePath;
        }

        // This is meant to be called as an OnLoad on an instance of an MsoCommandButton
        // that has been added at run time to some command bar when the Word document containing 
        // it is displayed.
        // It assigns a picture (and optionally a mask) to the MsoCommandButton.
        // When this method is invoked, the Word document will be activated, but the mail message
        // will not - that's why we always save picture files on the file system instead of an in-memory
        // database of images.
        public static void SetPicture(dynamic wordApp, string commandBarName, string buttonName, Bitmap picture)
        {
            LoadWordTemplate(wordApp);
            try
            {
                var paths = GetPicturePaths(picture);
                // Runs a macro from the loaded template, passing the picture path and the mask
                // path in that order.
                wordApp.Run("UpdateToolBar", commandBarName, buttonName, paths.Item1, paths.Item2);
            }
            catch (Exception ex)
            {
                ErrorHandling.Log(ex, true);
            }
        }

        /// <summary>
        /// Save a bitmap and a mask to temp files and return the file paths
        /// </summary>
        static Tuple<string, string> GetPicturePaths(Bitmap picture)
        {
            // Created on first use. Entries are never removed, so each distinct Bitmap instance is
            // converted and written only once.
            if (_picturePaths == null)
            {
                _picturePaths = new Dictionary<Bitmap, Tuple<string, string>>();
            }
            Tuple<string, string> paths;
            // The key is the Bitmap reference, so an equal image in a different instance misses
            // the cache and is saved again.
            if (_picturePaths.TryGetValue(picture, out paths))
            {
                return paths;
            }
            // The image will be white, except shapes with an alpha of 255, which will be rendered with their actual pixel value.
            var pictureWithoutMask = PictureHelper.RemoveMask(picture, System.Drawing.Color.White);

            var stream = new System.IO.MemoryStream();
            pictureWithoutMask.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
            // Picture and mask get different base names, so even if their bytes matched, the two
            // would not share a file.
            String picturePath = SaveToTempFile(stream.ToArray(), "PTimage.bmp");
            // The mask is the inverse of the alpha layer of the image
            var maskBitmap = PictureHelper.GetMaskFromAlpha(picture);
            stream = new System.IO.MemoryStream();
            maskBitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
            String maskPath = SaveToTempFile(stream.ToArray(), "PTimageMask.bmp");

            paths = new Tuple<string, string>(picturePath, maskPath);
            _picturePaths.Add(picture, paths);
            return paths;
        }
        static Dictionary<Bitmap, Tuple<string, string>> _picturePaths;
    }
}
