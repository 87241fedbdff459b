/*
 * Saves the photo frames and the editor image when the app is deactivated and puts them back when
 * it is activated again. Raw pixel data goes to isolated storage files, while bitmap sizes, effect
 * names and the current frame index go into the phone application service's State dictionary.
 * ApplicationDeactivated writes one .dat file per bitmap plus its size, and ApplicationActivated
 * reads them back, so the two must agree on file names, keys and byte layout. Each bitmap is
 * stored as its Pixels int array copied to bytes, four per pixel, with no header.
 * ApplicationClosing removes all the files.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Shell;
using System.IO;
using System.IO.IsolatedStorage;

namespace PhotoBooth.Utilities
{
    public static class CacheHelper
    {
        #region constant
        const string FrameEffectKey = "FrameEffect_";
        const string FrameSourceFileNameKey = "FrameSource_";
        const string FrameCroppedFileNameKey = "FrameCropped_";
        const string FrameSourceSizeKey = "FrameCroppedSize_";
        const string EditorBitmapFileNameKey = "EditorBitmap";
        const string EditorBitmapSizeKey = "EditorBitmapSize";
        const string FileExtensionKey = ".dat";
        const string CurrentFrameKey = "CurrentFrame";
        #endregion

        #region variable
        /// <summary>
        /// Index of the frame being worked on. It is kept across deactivation under CurrentFrameKey
        /// and read back at the end of ApplicationActivated.
        /// </summary>
        static int _currentFrame = 0;
        public static int CurrentFrame
        {
            get { return _currentFrame; }
            set { _currentFrame = value; }
        }
        #endregion

        #region public
        /// <summary>
        /// Rebuilds App.Frames and App.EditorBitmap from what ApplicationDeactivated left behind. A
        /// frame is restored only when its source file, its cropped file and its source size are
        /// all present. Its files are then deleted, while the editor bitmap file stays in place
        /// until DeleteFiles runs.
        /// </summary>
        public static void ApplicationActivated()
        {
            // Check to see if the key for the application state is in the dictionary.
            using (var isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                for (int i = 0; i < App.Frames.Length; i++)
                {
                    // A frame with no saved files or size is passed over; the frames after it
                    // are still restored.
                    if (!isf.FileExists(FrameSourceFileNameKey + i + FileExtensionKey) ||
                        !PhoneApplicationService.Current.State.ContainsKey(FrameSourceSizeKey + i) ||
                        !isf.FileExists(FrameCroppedFileNameKey + i + FileExtensionKey))
                        continue;

                    // Restore source bitmap
                    using (var file = isf.OpenFile(FrameSourceFileNameKey + i + FileExtensionKey, FileMode.Open, FileAccess.Read))
                    {
                        using(var br = new BinaryReader(file))
                        {
                            // The source bitmap's pixel size is written when the frame is saved
                            // on deactivation; the file holds just the raw pixels, so this size
                            // is what lets them be read back.
                            var size = Get(FrameSourceSizeKey + i, Size.Empty);
                            // Width and height come from the PixelWidth and PixelHeight saved on
                            // deactivation, so the casts to int lose nothing.
                            App.Frames[i].SourceBitmap = new WriteableBitmap((int)(size.Width), (int)(size.Height));
                            // Four bytes per int pixel: a 640x480 bitmap has 307,200 pixels and
                            // needs 1,228,800 bytes. Buffer.BlockCopy counts in bytes, not
                            // elements.
                            var source = new byte[App.Frames[i].SourceBitmap.Pixels.Length * 4];
                            br.Read(source, 0, source.Length);
                            Buffer.BlockCopy(source, 0, App.Frames[i].SourceBitmap.Pixels, 0, source.Length);
                            br.Close();
                        }
                        file.Close();
                    }

                    // Restore cropped bitmap
                    using (var file = isf.OpenFile(FrameCroppedFileNameKey + i + FileExtensionKey, FileMode.Open, FileAccess.Read))
                    {
                        using (var br = new BinaryReader(file))
                        {
                            // No size is stored for the cropped bitmap. It is rebuilt at
                            // App.FrameSize, so that size must equal the one the cropped bitmap
                            // had when it was written.
                            App.Frames[i].CroppedBitmap = 
                                new WriteableBitmap((int)(App.FrameSize.Width), (int)(App.FrameSize.Height));
                            var source = new byte[App.Frames[i].CroppedBitmap.Pixels.Length * 4];
                            br.Read(source, 0, source.Length);
                            Buffer.BlockCopy(source, 0, App.Frames[i].CroppedBitmap.Pixels, 0, source.Length);
                            br.Close();
                        }
                        file.Close();
                    }

                    // Both frame files are removed once read, so a later activation without a new
                    // deactivation finds no files and skips this frame.
                    DeleteFrameFile(isf, i);

                    // Restore effected
                    App.Frames[i].Effect = Get(FrameEffectKey + i, string.Empty);

                    // The preview is made again from the cropped bitmap with the restored effect.
                    App.Frames[i].PreviewBitmap = App.Frames[i].Effect == "grayscale" ? App.Frames[i].CroppedBitmap.Grayscale()
                        : App.Frames[i].Effect == "sepia" ? App.Frames[i].CroppedBitmap.Sepia() : App.Frames[i].CroppedBitmap.Clone();
                }

                // The editor bitmap is restored only if both its file and its size entry exist.
                // Otherwise App.EditorBitmap is left as it is.
                if (isf.FileExists(EditorBitmapFileNameKey + FileExtensionKey) &&
                    PhoneApplicationService.Current.State.ContainsKey(EditorBitmapSizeKey))
                {
                    using (var file = isf.OpenFile(EditorBitmapFileNameKey + FileExtensionKey, FileMode.Open, FileAccess.Read))
                    {
                        using (var br = new BinaryReader(file))
                        {
                            var size = Get(EditorBitmapSizeKey, Size.Empty);
                            App.EditorBitmap =
                                new WriteableBitmap((int)size.Width, (int)size.Height);
                            var source = new byte[App.EditorBitmap.Pixels.Length * 4];
                            br.Read(source, 0, source.Length);
                            Buffer.BlockCopy(source, 0, App.EditorBitmap.Pixels, 0, source.Length);
                            br.Close();
                        }
                        file.Close();
                    }
                }
            }

            // If no index was saved, the current value is kept. The stored value must be an int,
            // or the cast in Get throws.
            _currentFrame = Get<int>(CurrentFrameKey, _currentFrame);
        }

        /// <summary>
        /// Writes each frame that has both a source and a cropped bitmap, then the editor bitmap if
        /// present, and records sizes, effects and the frame index in State. Files are opened with
        /// FileMode.Create, so an earlier file with the same name is overwritten.
        /// </summary>
        public static void ApplicationDeactivated()
        {
            using (var isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                for (int i = 0; i < App.Frames.Length; i++)
                {
                    // A frame missing either bitmap writes nothing here, so no files or State keys
                    // are created for it.
                    if (App.Frames[i].SourceBitmap != null && App.Frames[i].CroppedBitmap != null)
                    {
                        // Save source bitmap
                        using (var file = isf.OpenFile(FrameSourceFileNameKey + i + FileExtensionKey, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            using (var bw = new BinaryWriter(file))
                            {
                                var source = new byte[App.Frames[i].SourceBitmap.Pixels.Length * 4];
                                // Copies the int pixels into bytes in memory order, the same
                                // layout ApplicationActivated copies back into Pixels.
                                Buffer.BlockCopy(App.Frames[i].SourceBitmap.Pixels, 0, source, 0, source.Length);
                                bw.Write(source, 0, source.Length);
                                bw.Close();
                            }
                            file.Close();
                        }

                        // Stored under FrameSourceSizeKey followed by the index, so frame 2 gets
                        // the constant followed by 2. ApplicationActivated requires this entry
                        // before it reads frame 2's files.
                        Add(FrameSourceSizeKey + i, new Size(App.Frames[i].SourceBitmap.PixelWidth, App.Frames[i].SourceBitmap.PixelHeight));

                        // Save cropped bitmap
                        using (var file = isf.OpenFile(FrameCroppedFileNameKey + i + FileExtensionKey, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            using (var bw = new BinaryWriter(file))
                            {
                                var source = new byte[App.Frames[i].CroppedBitmap.Pixels.Length * 4];
                                Buffer.BlockCopy(App.Frames[i].CroppedBitmap.Pixels, 0, source, 0, source.Length);
                                bw.Write(source, 0, source.Length);
                                bw.Close();
                            }
                            file.Close();
                        }

                        // Only the effect name is stored. ApplicationActivated rebuilds the
                        // preview bitmap from it and the cropped bitmap.
                        Add(FrameEffectKey + i, App.Frames[i].Effect);
                    }
                }

                if (App.EditorBitmap != null)
                {
                    using (var file = isf.OpenFile(EditorBitmapFileNameKey + FileExtensionKey, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        using (var bw = new BinaryWriter(file))
                        {
                            var source = new byte[App.EditorBitmap.Pixels.Length * 4];
                            Buffer.BlockCopy(App.EditorBitmap.Pixels, 0, source, 0, source.Length);
                            bw.Write(source, 0, source.Length);
                            bw.Close();
                        }
                        file.Close();
                    }

                    Add(EditorBitmapSizeKey, new Size(App.EditorBitmap.PixelWidth, App.EditorBitmap.PixelHeight));
                }
            }

            // Stored even when no bitmaps were written, so the frame index is restored on its own.
            Add(CurrentFrameKey, _currentFrame);
        }

        /// <summary>
        /// Nothing is meant to be kept past closing, so every cached file is removed.
        /// </summary>
        public static void ApplicationClosing()
        {
            DeleteFiles();
        }

        /// <summary>
        /// Deletes the frame files for every index in App.Frames, then the editor bitmap file. The
        /// size, effect and index entries in State are not touched.
        /// </summary>
        public static void DeleteFiles()
        {
            using (var isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                for (int i = 0; i < App.Frames.Length; i++)
                {
                    DeleteFrameFile(isf, i);
                }

                DeleteEditorBitmapFile(isf);
            }
        }

        #endregion

        #region private

        /// <summary>
        /// Each delete has its own try, so a failure on the source file does not stop the cropped
        /// file from being removed. Errors are ignored.
        /// </summary>
        private static void DeleteFrameFile(IsolatedStorageFile isf, int idx)
        {
            try
            {
                if (isf.FileExists(FrameSourceFileNameKey + idx + FileExtensionKey))
                    isf.DeleteFile(FrameSourceFileNameKey + idx + FileExtensionKey);
            }
            catch { }

            try
            {
                if (isf.FileExists(FrameCroppedFileNameKey + idx + FileExtensionKey))
                    isf.DeleteFile(FrameCroppedFileNameKey + idx + FileExtensionKey);
            }
            catch { }
        }

        /// <summary>
        /// Any error while checking or deleting the editor file is ignored.
        /// </summary>
        private static void DeleteEditorBitmapFile(IsolatedStorageFile isf)
        {
            try
            {
                if (isf.FileExists(EditorBitmapFileNameKey + FileExtensionKey))
                    isf.DeleteFile(EditorBitmapFileNameKey + FileExtensionKey);
            }
            catch { }
        }

        /// <summary>
        /// Replaces any existing entry, since adding a key that is already in the dictionary would
        /// throw.
        /// </summary>
        private static void Add(string key, object value)
        {
            if (PhoneApplicationService.Current.State.ContainsKey(key))
                PhoneApplicationService.Current.State.Remove(key);

            PhoneApplicationService.Current.State.Add(key, value);
        }

        /// <summary>
        /// Returns the stored value cast to T, or the given default when the key is absent. A
        /// stored value of another type makes the cast throw InvalidCastException.
        /// </summary>
        public static T Get<T>(string key, T value)
        {
            if (PhoneApplicationService.Current.State.ContainsKey(key))
                return (T)PhoneApplicationService.Current.State[key];
            else
                return value;
        }
        #endregion
    }
}
