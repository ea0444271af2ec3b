/*
 * Loads PNG images and icons embedded in this assembly by short name, building the manifest
 * resource name from a fixed namespace prefix and the file extension. A null or empty name, or a
 * missing resource, yields null instead of an exception.
 */
using System.Drawing;
using System.IO;
using System.Reflection;

namespace SQLBeauty.App.Resources
{
    /// <summary>
    /// 埋め込みリソースとして持つ画像とアイコンを読み込む。
    /// 見つからない場合は null を返す。
    /// </summary>
    public static class IconResources
    {
        private const string Prefix = "SQLBeauty.App.Resources.";

        public static Image LoadPng(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            // Example: LoadPng("open") looks up the resource "SQLBeauty.App.Resources.open.png".
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(Prefix + name + ".png"))
            {
                if (stream == null)
                {
                    return null;
                }

                // GDI+ needs the source stream for the whole life of an image made by
                // Image.FromStream, so the image is copied into a new Bitmap before both are
                // disposed.
                using (Image source = Image.FromStream(stream))
                {
                    // 元ストリームを解放した後でも使えるように、必ず複製する。
                    return new Bitmap(source);
                }
            }
        }

        public static Icon LoadIcon(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(Prefix + name + ".ico"))
            {
                if (stream == null)
                {
                    return null;
                }

                // The icon is built while the resource stream is still open; the stream is
                // disposed when the method returns.
                return new Icon(stream);
            }
        }
    }
}
