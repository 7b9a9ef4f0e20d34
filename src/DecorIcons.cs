using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;

namespace CityPlanner;

// Material icons, cached as png files
internal static class DecorIcons
{
    /// <summary>
    /// Set once icons were written, so the cache is built only once per run.
    /// </summary>
    private static bool done;

    internal static string Dir => Path.Combine(Paths.CachePath, "CityPlanner", "icons");

    // A file name for a material, anything but letters, digits, '-' and '_' becomes '_'
    internal static string FileName(string material) =>
        string.Concat(material.Select(c => char.IsLetterOrDigit(c) || c == '-' || c == '_' ? c : '_')) + ".png";

    // Writes a region of the texture as a png, scaled down to size on its longer side
    private static bool SavePng(Texture source, Rect region, string path, int size)
    {
        if (source == null || region.width < 1f || region.height < 1f) return false;
        // Scale is capped at 1, so a region never grows; a 512 by 256 region at size 128 becomes
        // 128 by 64.
        float scale = Mathf.Min(1f, size / Mathf.Max(region.width, region.height));
        int width = Mathf.Max(1, Mathf.RoundToInt(region.width * scale));
        int height = Mathf.Max(1, Mathf.RoundToInt(region.height * scale));
        var target = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32);
        var previous = RenderTexture.active;
        try
        {
            // Blit takes scale and offset as fractions of the source texture, so the region is
            // divided by its size.
            Graphics.Blit(source, target,
                new Vector2(region.width / source.width, region.height / source.height),
                new Vector2(region.x / source.width, region.y / source.height));
            RenderTexture.active = target;
            // ReadPixels reads from the active render texture, which is why target is made active
            // first.
            var image = new Texture2D(width, height, TextureFormat.RGBA32, false);
            image.ReadPixels(new Rect(0f, 0f, width, height), 0, 0);
            image.Apply();
            File.WriteAllBytes(path, ImageConversion.EncodeToPNG(image));
            Object.Destroy(image);
            return true;
        }
        finally
        {
            // The previous active texture is restored and the temporary one released even when
            // writing the file fails.
            RenderTexture.active = previous;
            RenderTexture.ReleaseTemporary(target);
        }
    }
}
