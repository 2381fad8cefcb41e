using System;
using System.Collections.Generic;
using System.IO;
using LemmInterfaces;

namespace Zallenia.Morphology
{
    /// <summary>
    /// One lemmatizer per language ("Russian" or "English") over LemmNetAnyCPU, reading the
    /// dictionaries folder that ships beside the add-in (dicts/rus.txt, dicts/eng.txt).
    /// </summary>
    public class Lemmatizer
    {
        private static readonly Dictionary<string, Lemmatizer> instances = new Dictionary<string, Lemmatizer>();
        private static LemmNetAnyCPU.Lemmatizer lemmatizer;

        private readonly Func<string, LemmDescription> lemm;

        private Lemmatizer(string language)
        {
            if (language == "English")
                lemm = lemmatizer.GetEngLemm;
            else
                lemm = lemmatizer.GetRusLemm;
        }

        public static Lemmatizer GetInstance(string language)
        {
            lock (instances)
            {
                Lemmatizer instance;
                if (!instances.TryGetValue(language, out instance))
                {
                    // The library extracts its DLL on each construction, so both languages share one.
                    if (lemmatizer == null)
                        lemmatizer = new LemmNetAnyCPU.Lemmatizer(DictionariesFolder);
                    instance = new Lemmatizer(language);
                    instances[language] = instance;
                }
                return instance;
            }
        }

        public static string DictionariesFolder
        {
            get
            {
                // CodeBase is the add-in's install folder even when Office runs a shadow copy.
                var assemblyPath = new Uri(typeof(Lemmatizer).Assembly.CodeBase).LocalPath;
                return Path.Combine(Path.GetDirectoryName(assemblyPath), "dicts");
            }
        }

        public string GetNormalForm(string word)
        {
            return lemm(word).NormalForm ?? word;
        }

        public string GetAccusative(string word)
        {
            return lemm(word).Accusative ?? word;
        }
    }
}
