// Stand-in for Canon's CFRL face-recognition SDK (not served): a plain recogniser. Faces are the
// connected regions that stand out from the background (the median of the image border); a face's
// feature is the 16x16 grey thumbnail of the inner part of its box (a fifth in from each side).
// Two faces score 0 to 1000: the correlation of their thumbnails with the means removed (none for
// a correlation of 0 or less) times the closeness of their brightness. Registrations live in the
// dictionary file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Canon.CFRL;

internal unsafe class Recognizer
{
    internal class Entry
    {
        public string Uuid;
        public int GroupId;
        public float[] Feature;

        public void WriteTo(Registration* registration)
        {
            Module1.StringAssign(&registration->Uuid, Uuid);
            registration->GroupId = GroupId;
        }
    }

    private const int Side = 16;
    private readonly string _path;
    private readonly List<Entry> _entries = new List<Entry>();

    public Recognizer(string path)
    {
        _path = path;
        if (!File.Exists(path)) return;
        foreach (var line in File.ReadAllLines(path))
        {
            var f = line.Split('\t');
            if (f.Length != 3) continue;
            _entries.Add(new Entry
            {
                Uuid = f[0],
                GroupId = int.Parse(f[1], CultureInfo.InvariantCulture),
                Feature = f[2].Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray()
            });
        }
    }

    public List<Entry> Entries
    {
        get { lock (_entries) return _entries.ToList(); }
    }

    private void Save()
    {
        var folder = Path.GetDirectoryName(Path.GetFullPath(_path));
        if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
        File.WriteAllLines(_path, _entries.Select(e => string.Join("\t", e.Uuid,
            e.GroupId.ToString(CultureInfo.InvariantCulture),
            string.Join(",", e.Feature.Select(v => v.ToString("R", CultureInfo.InvariantCulture))))));
    }

    public Entry Register(float[] feature, int personalId)
    {
        var entry = new Entry { Uuid = Guid.NewGuid().ToString(), GroupId = personalId, Feature = feature };
        lock (_entries)
        {
            _entries.Add(entry);
            Save();
        }
        return entry;
    }

    public bool Delete(string uuid)
    {
        lock (_entries)
        {
            if (_entries.RemoveAll(e => e.Uuid == uuid) == 0) return false;
            Save();
            return true;
        }
    }

    /// <summary>The best max registrations for the feature, highest score first.</summary>
    public List<KeyValuePair<Entry, int>> Match(float[] feature, int max)
    {
        return Entries.Select(e => new KeyValuePair<Entry, int>(e, Score(feature, e.Feature)))
            .OrderByDescending(m => m.Value).Take(max).ToList();
    }

    private static int Score(float[] a, float[] b)
    {
        // The last element is the mean brightness, the others the thumbnail.
        int n = a.Length - 1;
        double ma = a[n], mb = b[n], sab = 0, saa = 0, sbb = 0;
        for (var i = 0; i < n; i++)
        {
            sab += (a[i] - ma) * (b[i] - mb);
            saa += (a[i] - ma) * (a[i] - ma);
            sbb += (b[i] - mb) * (b[i] - mb);
        }
        var correlation = saa == 0 || sbb == 0 ? (saa == sbb ? 1.0 : 0.0) : sab / Math.Sqrt(saa * sbb);
        var brightness = 1.0 - Math.Abs(ma - mb) / 255.0;
        return (int) Math.Round(1000 * Math.Max(correlation, 0) * brightness);
    }

    private static double Grey(Image* image, int x, int y)
    {
        var p = image->Data + (y * image->Width + x) * image->BytesPerPixel;
        return image->BytesPerPixel == 1 ? p[0] : 0.114 * p[0] + 0.587 * p[1] + 0.299 * p[2];
    }

    public static float[] Feature(Image* image, Rect rect)
    {
        // The outline and the background round the face do not count.
        rect = new Rect { X = rect.X + rect.Width / 5, Y = rect.Y + rect.Height / 5, Width = rect.Width * 3 / 5, Height = rect.Height * 3 / 5 };
        var feature = new float[Side * Side + 1];
        double total = 0;
        for (var j = 0; j < Side; j++)
        for (var i = 0; i < Side; i++)
        {
            int x0 = rect.X + rect.Width * i / Side, x1 = Math.Max(x0 + 1, rect.X + rect.Width * (i + 1) / Side);
            int y0 = rect.Y + rect.Height * j / Side, y1 = Math.Max(y0 + 1, rect.Y + rect.Height * (j + 1) / Side);
            double sum = 0;
            int count = 0;
            for (var y = Math.Max(y0, 0); y < Math.Min(y1, image->Height); y++)
            for (var x = Math.Max(x0, 0); x < Math.Min(x1, image->Width); x++)
            {
                sum += Grey(image, x, y);
                count++;
            }
            feature[j * Side + i] = (float) (count == 0 ? 0 : sum / count);
            total += feature[j * Side + i];
        }
        feature[Side * Side] = (float) (total / (Side * Side));
        return feature;
    }

    /// <summary>
    /// Connected regions that differ from the border's median grey by more than the level's
    /// threshold (HIGH 24, STANDARD 40, LOW 64), at least MinFaceWidth wide and, when
    /// MaxFaceWidth is positive, at most that wide; left to right.
    /// </summary>
    public static List<DetectResult> Detect(Image* image, DetectParameter* parameter)
    {
        int w = image->Width, h = image->Height;
        var border = new List<double>();
        for (var x = 0; x < w; x++) { border.Add(Grey(image, x, 0)); border.Add(Grey(image, x, h - 1)); }
        for (var y = 0; y < h; y++) { border.Add(Grey(image, 0, y)); border.Add(Grey(image, w - 1, y)); }
        border.Sort();
        var background = border[border.Count / 2];
        var threshold = parameter->Level == 0 ? 24 : parameter->Level == 2 ? 64 : 40;

        var label = new int[w * h];
        for (var i = 0; i < label.Length; i++)
            label[i] = Math.Abs(Grey(image, i % w, i / w) - background) > threshold ? -1 : 0;

        var faces = new List<DetectResult>();
        var queue = new Queue<int>();
        var next = 0;
        for (var start = 0; start < label.Length; start++)
        {
            if (label[start] != -1) continue;
            next++;
            int minX = w, minY = h, maxX = -1, maxY = -1, area = 0;
            label[start] = next;
            queue.Enqueue(start);
            while (queue.Count > 0)
            {
                var i = queue.Dequeue();
                int x = i % w, y = i / w;
                area++;
                minX = Math.Min(minX, x); maxX = Math.Max(maxX, x);
                minY = Math.Min(minY, y); maxY = Math.Max(maxY, y);
                if (x > 0 && label[i - 1] == -1) { label[i - 1] = next; queue.Enqueue(i - 1); }
                if (x < w - 1 && label[i + 1] == -1) { label[i + 1] = next; queue.Enqueue(i + 1); }
                if (y > 0 && label[i - w] == -1) { label[i - w] = next; queue.Enqueue(i - w); }
                if (y < h - 1 && label[i + w] == -1) { label[i + w] = next; queue.Enqueue(i + w); }
            }
            int width = maxX - minX + 1, height = maxY - minY + 1;
            if (width < parameter->MinFaceWidth) continue;
            if (parameter->MaxFaceWidth > 0 && width > parameter->MaxFaceWidth) continue;
            var face = default(DetectResult);
            face.Face.Rect = new Rect { X = minX, Y = minY, Width = width, Height = height };
            face.Face.Likelihood = area * 1000 / (width * height);
            faces.Add(face);
        }
        return faces.OrderBy(f => f.Face.Rect.X).ThenBy(f => f.Face.Rect.Y).ToList();
    }
}
