// Stand-in for the NorteTec lemmatizer DLL (LemmNetAnyCPU.libs.NorteTec-x64/x32.dll) that
// 003_LemmNetAnyCPU embeds and loads; the original is not in the repository and cannot be had.
// It looks words up in two plain dictionary files in dictsFolder, rus.txt and eng.txt, one line a
// word form: form<TAB>normal form<TAB>accusative<TAB>part of speech ('#' starts a comment line).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LemmInterfaces;

namespace NorteTec
{
    public class Lemmatizer : ILemmatizer
    {
        readonly Dictionary<string, LemmDescription> rus;
        readonly Dictionary<string, LemmDescription> eng;

        public Lemmatizer(string dictsFolder)
        {
            rus = Load(dictsFolder, "rus.txt");
            eng = Load(dictsFolder, "eng.txt");
        }

        public LemmDescription GetRusLemm(string word)
        {
            return Find(rus, word);
        }

        public LemmDescription GetEngLemm(string word)
        {
            return Find(eng, word);
        }

        static LemmDescription Find(Dictionary<string, LemmDescription> dict, string word)
        {
            word = word ?? "";
            LemmDescription found;
            if (dict.TryGetValue(word.ToLowerInvariant(), out found))
                return new LemmDescription { NormalForm = found.NormalForm, Accusative = found.Accusative, PartOfSpeech = found.PartOfSpeech };
            return new LemmDescription { NormalForm = word, Accusative = word, PartOfSpeech = "" };
        }

        static Dictionary<string, LemmDescription> Load(string folder, string fileName)
        {
            var dict = new Dictionary<string, LemmDescription>();
            var path = string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, fileName);
            if (path == null || !File.Exists(path))
                return dict;
            foreach (var line in File.ReadAllLines(path, Encoding.UTF8))
            {
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                var parts = line.Split('\t');
                if (parts.Length < 2)
                    continue;
                var form = parts[0].Trim().ToLowerInvariant();
                var normal = parts[1].Trim();
                var accusative = parts.Length > 2 && parts[2].Trim().Length > 0 ? parts[2].Trim() : form;
                var pos = parts.Length > 3 ? parts[3].Trim() : "";
                if (!dict.ContainsKey(form))
                    dict[form] = new LemmDescription { NormalForm = normal, Accusative = accusative, PartOfSpeech = pos };
            }
            return dict;
        }
    }
}
