// Stand-in for the external renderers (POV-Ray's command line; the photorealistic renderer's: <scene.dae> <settings.json> <image>): reads the scene file it is given and writes a blank image of the asked size where asked.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using StbImageWriteSharp;

static class Renderer
{
    // POV-Ray options: +I<scene> +O<image> +W<width> +H<height> +FN (PNG), +FJ (JPEG), +FB (BMP); others are taken and ignored.
    // The photorealistic renderer's: the COLLADA scene, its settings (JSON: imageWidth, imageHeight) and the image to write (PNG).
    static int Main(string[] args)
    {
        if (args.Length == 3 && args[0].EndsWith(".dae", StringComparison.OrdinalIgnoreCase)) {
            if (!File.Exists(args[0]) || !File.Exists(args[1])) {
                Console.Error.WriteLine($"Renderer: no scene or settings ({string.Join(" ", args)})");
                return 1;
            }
            JsonElement settings = JsonDocument.Parse(File.ReadAllText(args[1])).RootElement;
            return Write(args[0], args[2], settings.GetProperty("imageWidth").GetInt32(), settings.GetProperty("imageHeight").GetInt32(), "+FN");
        }
        string Option(string name) => args.Where(a => a.StartsWith("+" + name, StringComparison.OrdinalIgnoreCase)).Select(a => a.Substring(1 + name.Length).Trim('"')).LastOrDefault();
        string scene = Option("I");
        string image = Option("O");
        if (scene == null || image == null || !File.Exists(scene)) {
            Console.Error.WriteLine($"Renderer: no scene or output given ({string.Join(" ", args)})");
            return 1;
        }
        int width = int.TryParse(Option("W"), out int w) && w > 0 ? w : 320;
        int height = int.TryParse(Option("H"), out int h) && h > 0 ? h : 240;
        return Write(scene, image, width, height, args);
    }

    static int Write(string scene, string image, int width, int height, params string[] args)
    {
        byte[] pixels = Enumerable.Repeat((byte)255, width * height * 4).ToArray();
        using var stream = File.Create(image);
        var writer = new ImageWriter();
        if (args.Any(a => a.Equals("+FJ", StringComparison.OrdinalIgnoreCase))) writer.WriteJpg(pixels, width, height, ColorComponents.RedGreenBlueAlpha, stream, 90);
        else if (args.Any(a => a.Equals("+FB", StringComparison.OrdinalIgnoreCase))) writer.WriteBmp(pixels, width, height, ColorComponents.RedGreenBlueAlpha, stream);
        else writer.WritePng(pixels, width, height, ColorComponents.RedGreenBlueAlpha, stream);
        Console.WriteLine($"Renderer: {scene} -> {image} ({width}x{height})");
        return 0;
    }
}
