// Stand-in for UnityEngine's Texture, Texture2D, RenderTexture, Sprite and Graphics
// (UnityEngine.CoreModule): textures hold their pixels in memory; Blit, CopyTexture and ReadPixels
// copy them (Blit resamples to the nearest pixel). Nothing reaches a GPU.
using System;

namespace UnityEngine;

public enum TextureFormat { RGBA32 = 4 }

public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }

public enum RenderTextureReadWrite { Default, Linear, sRGB }

public enum FilterMode { Point, Bilinear }

public enum TextureWrapMode { Repeat, Clamp }

public class Texture : Object
{
    private int _width;
    private int _height;
    internal Color[] _pixels;

    internal Texture(int width, int height)
    {
        _width = Math.Max(1, width);
        _height = Math.Max(1, height);
        _pixels = new Color[_width * _height];
    }

    public virtual int width
    {
        get => _width;
        set => Resize(value, _height);
    }

    public virtual int height
    {
        get => _height;
        set => Resize(_width, value);
    }

    public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    public TextureWrapMode wrapMode { get; set; }
    /// <summary>
    /// Always true here, while Unity reports false for a texture imported without read/write
    /// access.
    /// </summary>
    public virtual bool isReadable => true;

    internal void Resize(int width, int height)
    {
        _width = Math.Max(1, width);
        _height = Math.Max(1, height);
        _pixels = new Color[_width * _height];
    }

    internal Color[] Read(int x, int y, int w, int h)
    {
        var result = new Color[w * h];
        for (int row = 0; row < h; row++)
        {
            for (int col = 0; col < w; col++)
            {
                int sx = Math.Clamp(x + col, 0, _width - 1);
                int sy = Math.Clamp(y + row, 0, _height - 1);
                result[row * w + col] = _pixels[sy * _width + sx];
            }
        }

        return result;
    }

    internal void Write(int x, int y, int w, int h, Color[] colors)
    {
        for (int row = 0; row < h; row++)
        {
            for (int col = 0; col < w; col++)
            {
                int dx = x + col;
                int dy = y + row;
                if (dx >= 0 && dy >= 0 && dx < _width && dy < _height && row * w + col < colors.Length)
                {
                    _pixels[dy * _width + dx] = colors[row * w + col];
                }
            }
        }
    }
}

public class Texture2D : Texture
{
    public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
    {
    }

    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height) => format = textureFormat;

    public TextureFormat format { get; private set; }

    public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) => Read(x, y, blockWidth, blockHeight);
    public void SetPixels(Color[] colors) => Write(0, 0, width, height, colors);

    /// <summary>
    /// Empty because pixels already live in memory; Unity uploads them to the GPU, and
    /// makeNoLongerReadable has no effect here.
    /// </summary>
    public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
    {
    }

    /// <summary>Copies the source rectangle of RenderTexture.active to (destX, destY).</summary>
    public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
    {
        RenderTexture active = RenderTexture.active;
        if (active == null)
        {
            return;
        }

        int w = (int)source.width;
        int h = (int)source.height;
        Write(destX, destY, w, h, active.Read((int)source.x, (int)source.y, w, h));
    }
}

public class RenderTexture : Texture
{
    public RenderTexture(int width, int height, int depth) : base(width, height)
    {
    }

    public static RenderTexture active { get; set; }

    /// <summary>
    /// Every call makes a new texture and ReleaseTemporary does nothing, unlike Unity, which pools
    /// temporary render textures.
    /// </summary>
    public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0,
        RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default) =>
        new(width, height, depthBuffer);

    public static void ReleaseTemporary(RenderTexture temp)
    {
    }
}

public static class Graphics
{
    /// <summary>Scales source onto dest (nearest pixel).</summary>
    public static void Blit(Texture source, RenderTexture dest)
    {
        if (source == null || dest == null)
        {
            return;
        }

        var colors = new Color[dest.width * dest.height];
        for (int y = 0; y < dest.height; y++)
        {
            for (int x = 0; x < dest.width; x++)
            {
                colors[y * dest.width + x] = source.Read(x * source.width / dest.width, y * source.height / dest.height, 1, 1)[0];
            }
        }

        dest.Write(0, 0, dest.width, dest.height, colors);
    }

    /// <summary>
    /// srcElement, srcMip, dstElement and dstMip are ignored, since these textures have a single
    /// slice and no mip levels.
    /// </summary>
    public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight,
        Texture dst, int dstElement, int dstMip, int dstX, int dstY) =>
        dst.Write(dstX, dstY, srcWidth, srcHeight, src.Read(srcX, srcY, srcWidth, srcHeight));
}

public class Sprite : Object
{
    private Texture2D _texture;
    private Rect _rect;

    /// <summary>
    /// No code here sets _texture, so each sprite gets a blank 1x1 texture of its own on first use,
    /// where Unity's sprite returns the texture it was made from.
    /// </summary>
    public Texture2D texture => _texture ??= new Texture2D(1, 1) { name = name };
    public Rect rect => _rect.width > 0f ? _rect : new Rect(0f, 0f, texture.width, texture.height);
}
