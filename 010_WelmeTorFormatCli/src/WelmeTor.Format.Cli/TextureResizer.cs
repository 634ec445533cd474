/*
 * Shrinks oversized images in a project's assets folder so their longer side fits a pixel limit,
 * rewriting each file in its original format. TryToResizeTextureIfNecessary walks the folder's
 * top-level entries, calls ResizeTexture on each file and turns the summed per-file error counts
 * into a single 0 or 1 result.
 */
using System;
using System.Drawing;
using System.IO;

namespace WelmeTor.Format.Cli
{
    public class TextureResizer
    {
        /// <summary>
        /// Returns 0 when there is no assets folder or every file succeeds, and 1 if any file
        /// failed or the scan threw; subdirectories are not searched.
        /// </summary>
        public static int TryToResizeTextureIfNecessary(String projectPath)
        {
            int errorCnt = 0;

            try
            {
                var assetsPath = Path.Combine(projectPath, "assets");

                if (!Directory.Exists(assetsPath))
                {
                    Console.WriteLine("Assets folder does not exist, ignore");
                    return 0;
                }

                var directory = new DirectoryInfo(assetsPath);

                var textures = directory.GetFileSystemInfos();
                if (textures == null)
                {
                    Console.WriteLine("No textures in assets folder, ignore");
                    return 0;
                }

                foreach (var entry in textures)
                {
                    var filePath = entry.FullName;
                    // File.Exists filters out entries that are subdirectories.
                    if (File.Exists(filePath))
                    {
                        Console.WriteLine("Trying to resize texture " + filePath);
                        errorCnt += ResizeTexture(filePath);
                    }
                }

                if (errorCnt > 0)
                {
                    Console.WriteLine(
                        $"[Texture resizer] {errorCnt} error(s) occured while trying to resize textures");

                    return 1;
                }

                return 0;
            }
            catch (Exception exc)
            {
                Console.WriteLine("[Texture resizer] Error occured while trying to resize textures: " + exc.Message);
                return 1;
            }
        }

        /// <summary>
        /// Returns 0 if the image is already within the limit or was rewritten, and 1 on any
        /// failure, including a file that is not an image.
        /// </summary>
        public static int ResizeTexture(String filePath, int limit = 4096)
        {
            try
            {
                // Reading all the bytes first means no file handle is held on filePath, so the
                // file can be deleted and rewritten below.
                using (var ms = new MemoryStream(File.ReadAllBytes(filePath)))
                using (var image = Image.FromStream(ms, true, false))
                {
                    // Only images with both sides below the limit are skipped; a side exactly
                    // equal to the limit still goes through resizing at scale 1.
                    if (image.Height < limit && image.Width < limit)
                    {
                        return 0;
                    }

                    // The scale fits the longer side to the limit and keeps the aspect ratio, e.g.
                    // 8192x6000 with limit 4096 gives 0.5 and 4096x3000; the int casts truncate.
                    double scale = limit * 1.0 / Math.Max(image.Height, image.Width);
                    
                    int newWidth = (int)(image.Width * scale);
                    int newHeight = (int)(image.Height * scale);

                    var newImage = new Bitmap(newWidth, newHeight);
                    var graphics = Graphics.FromImage(newImage);

                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(image, 0, 0, newWidth, newHeight);
                    graphics.Dispose();
                    
                    using (var output = new MemoryStream())
                    {
                        // Saving with the source image's RawFormat keeps the file's original
                        // encoding under the same path.
                        newImage.Save(output, image.RawFormat);
                        File.Delete(filePath);
                        File.WriteAllBytes(filePath, output.ToArray());
                    }

                    return 0;
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("[Texture Resizer]" + exc.Message);
                return 1;
            }
        }
    }
}
