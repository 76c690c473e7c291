// Part of the CAD host stand-in (RevitHost): reads the host's own plain text model format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;

namespace RevitHost
{
    /// <summary>
    /// The model format: one declaration a line, words separated by blanks, "double quotes" around
    /// words with blanks, '#' starts a comment. Lengths are in feet.
    ///   title &lt;text&gt;
    ///   level &lt;name&gt; &lt;elevation&gt;
    ///   view &lt;name&gt;                       (the first view is the active one)
    ///   element &lt;BuiltInCategory&gt; &lt;name&gt; [level=&lt;level name&gt;] [point=x,y,z] [line=x,y,z;x,y,z]
    ///   param &lt;name&gt; string|integer|double &lt;value&gt;   (a parameter of the element declared last;
    ///                                                  a BuiltInParameter name makes a built-in one)
    /// </summary>
    public static class ModelFile
    {
        public static void Read(string path, Document document)
        {
            document.PathName = Path.GetFullPath(path);
            document.Title = Path.GetFileNameWithoutExtension(path);
            var levels = new Dictionary<string, Level>();
            Element last = null;
            int number = 0;
            foreach (string line in File.ReadAllLines(path))
            {
                number++;
                List<string> words = split(line);
                if (words.Count == 0)
                    continue;
                try
                {
                    switch (words[0])
                    {
                        case "title":
                            document.Title = string.Join(" ", words.Skip(1));
                            break;
                        case "level":
                            need(words, 3);
                            Level level = Level.Create(document, number_(words[2]));
                            level.Name = words[1];
                            levels[level.Name] = level;
                            last = level;
                            break;
                        case "view":
                            need(words, 2);
                            var view = new View { Name = words[1] };
                            document.AddElement(view);
                            view.Category = document.Settings.Categories.get_Item(BuiltInCategory.OST_Views);
                            if (document.ActiveView == null)
                                document.ActiveView = view;
                            last = view;
                            break;
                        case "element":
                            need(words, 3);
                            last = element(document, levels, words);
                            break;
                        case "param":
                            need(words, 4);
                            if (last == null)
                                throw new FormatException("param before any element");
                            parameter(last, words[1], words[2], string.Join(" ", words.Skip(3)));
                            break;
                        default:
                            throw new FormatException("unknown declaration " + words[0]);
                    }
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is KeyNotFoundException)
                {
                    throw new FormatException(string.Format("{0}({1}): {2}", path, number, e.Message), e);
                }
            }
        }

        private static Element element(Document document, Dictionary<string, Level> levels, List<string> words)
        {
            if (!Enum.TryParse(words[1], out BuiltInCategory category) || category == BuiltInCategory.INVALID)
                throw new FormatException("unknown category " + words[1]);
            var element = new Element { Name = words[2] };
            document.AddElement(element);
            element.Category = document.Settings.Categories.get_Item(category);
            foreach (string option in words.Skip(3))
            {
                int equals = option.IndexOf('=');
                if (equals < 0)
                    throw new FormatException("expected key=value: " + option);
                string key = option.Substring(0, equals), value = option.Substring(equals + 1);
                switch (key)
                {
                    case "level":
                        element.LevelId = levels[value].Id;
                        break;
                    case "point":
                        element.Location = new LocationPoint(xyz(value));
                        break;
                    case "line":
                        string[] ends = value.Split(';');
                        if (ends.Length != 2)
                            throw new FormatException("a line needs two points: " + value);
                        element.Location = new LocationCurve(Line.CreateBound(xyz(ends[0]), xyz(ends[1])));
                        break;
                    default:
                        throw new FormatException("unknown element option " + key);
                }
            }
            return element;
        }

        private static void parameter(Element element, string name, string type, string value)
        {
            StorageType storage;
            object typed;
            switch (type)
            {
                case "string": storage = StorageType.String; typed = value; break;
                case "integer": storage = StorageType.Integer; typed = int.Parse(value, CultureInfo.InvariantCulture); break;
                case "double": storage = StorageType.Double; typed = number_(value); break;
                default: throw new FormatException("unknown parameter type " + type);
            }
            if (Enum.TryParse(name, out BuiltInParameter builtIn) && builtIn != BuiltInParameter.INVALID)
                element.AddParameter(builtIn, storage, typed);
            else
                element.AddParameter(new InternalDefinition(name, storage), typed);
        }

        private static XYZ xyz(string text)
        {
            string[] parts = text.Split(',');
            if (parts.Length != 3)
                throw new FormatException("a point needs x,y,z: " + text);
            return new XYZ(number_(parts[0]), number_(parts[1]), number_(parts[2]));
        }

        private static double number_(string text) => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

        private static void need(List<string> words, int count)
        {
            if (words.Count < count)
                throw new FormatException(words[0] + " needs " + (count - 1) + " values");
        }

        private static List<string> split(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line)
            {
                if (c == '"') { quoted = !quoted; any = true; }
                else if (c == '#' && !quoted) break;
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any) words.Add(word.ToString());
                    word.Clear(); any = false;
                }
                else { word.Append(c); any = true; }
            }
            if (any)
                words.Add(word.ToString());
            return words;
        }
    }
}
