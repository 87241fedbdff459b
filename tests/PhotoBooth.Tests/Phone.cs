/*
 * Holds one PhoneHost per test, writing what the app says to a StringWriter and its pictures to a
 * fresh temp folder, plus helpers that send command lines, read the screen, find elements, read
 * bitmap pixels and write PNG photos. The isolated store is shared by tests, so the constructor
 * empties it and the assembly attribute turns off parallel tests. Dispose puts the trial flag back
 * and removes the pictures folder, or the file a test left in its place.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Marketplace;
using StbImageWriteSharp;
using WindowsPhone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhotoBooth.Tests
{
    // The phone a test holds: the host with an emptied isolated store and its own pictures folder.
    public sealed class Phone : IDisposable
    {
        public const int Grey = unchecked((int)0xFF333333);
        public readonly StringWriter Output = new StringWriter();
        /// <summary>
        /// A new GUID per phone keeps each test's pictures apart.
        /// </summary>
        public readonly string Pictures = Path.Combine(Path.GetTempPath(), "photobooth-" + Guid.NewGuid().ToString("N"));
        public readonly PhoneHost Host;

        public Phone()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                foreach (var file in store.GetFileNames())
                    store.DeleteFile(file);
            Directory.CreateDirectory(Pictures);
            Host = new PhoneHost(Output, Pictures);
        }

        public static string[] StoreFiles(string pattern)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                return store.GetFileNames(pattern);
        }

        public void Do(params string[] lines)
        {
            foreach (var line in lines)
                Host.Execute(line);
        }

        /// <summary>
        /// Show is only called while the host runs; a stopped app reads as empty text.
        /// </summary>
        public string Screen { get { return Host.Running ? Host.Show() : ""; } }
        public string Said { get { return Output.ToString(); } }

        // Fills a frame of the 1x4 layout from the photo chooser; the lines run in the editor.
        public void Edit(int frame, string photo, params string[] lines)
        {
            // answer 1 picks the photo chooser in the source question.
            Do("tap Frame1x4_" + frame + "Image", "answer 1", "photo " + photo);
            Do(lines);
        }

        public Visibility Visibility(string name) { return Host.Find(name).Visibility; }

        public WriteableBitmap Shown(string image) { return (WriteableBitmap)((Image)Host.Find(image)).Source; }

        /// <summary>
        /// Pixels is row-major: in a 373-wide bitmap (186, 240) sits at 240 * 373 + 186 = 89706.
        /// </summary>
        public int Pixel(string image, int x, int y) { return Shown(image).Pixels[y * Shown(image).PixelWidth + x]; }

        // A photo file at the frame's size: each pixel's colour from its place.
        public string Photo(string name, Func<int, int, int> argb, int width = 373, int height = 480)
        {
            var rgba = new byte[width * height * 4];
            for (var i = 0; i < width * height; i++)
            {
                // i % width is the column and i / width the row; the ARGB int is unpacked into R,
                // G, B, A bytes, so 0xFFC86432 becomes C8 64 32 FF.
                var c = argb(i % width, i / width);
                rgba[4 * i] = (byte)(c >> 16);
                rgba[4 * i + 1] = (byte)(c >> 8);
                rgba[4 * i + 2] = (byte)c;
                rgba[4 * i + 3] = (byte)(c >> 24);
            }
            var path = Path.Combine(Pictures, name);
            using (var file = File.Create(path))
                new ImageWriter().WritePng(rgba, width, height, ColorComponents.RedGreenBlueAlpha, file);
            return path;
        }

        public void Dispose()
        {
            LicenseInformation.Trial = true;
            // The save-failure test swaps the folder for a file, so either may exist here.
            if (File.Exists(Pictures))
                File.Delete(Pictures);
            else
                Directory.Delete(Pictures, true);
        }
    }
}
