/*
 * Loads a lemmatizer library built for the current process architecture from an embedded resource,
 * then forwards Russian and English lemma lookups to it. The constructor writes the chosen build
 * to a temporary file, loads it and creates its lemmatizer with the dictionaries folder.
 */
using System;
using LemmInterfaces;

namespace LemmNetAnyCPU
{
	public class Lemmatizer
	{
        System.Reflection.Assembly lemmatizerAssembly;
        ILemmatizer lemmatizer;
		public Lemmatizer(string dictsFolder)
		{
            // A pointer size of 8 bytes means a 64-bit process, which selects the x64 resource;
            // any other size selects x32.
            var is64 = IntPtr.Size == 8;
            System.IO.Stream resFilestream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(string.Format("LemmNetAnyCPU.libs.NorteTec-{0}.dll",is64 ? "x64" : "x32"));
            byte[] bytes = new byte[resFilestream.Length];
            resFilestream.Read(bytes, 0, (int)resFilestream.Length);
            // Assembly.LoadFile takes a file path, so the resource bytes are written to disk
            // first.
            var lemmLib = System.IO.Path.GetTempFileName() + ".dll";
            System.IO.File.WriteAllBytes(lemmLib, bytes);
            lemmatizerAssembly = System.Reflection.Assembly.LoadFile(lemmLib);
            var type = lemmatizerAssembly.GetType("NorteTec.Lemmatizer");
            // The as cast gives null when the created type does not implement ILemmatizer.
            lemmatizer = Activator.CreateInstance(type, dictsFolder) as ILemmatizer;
		}

        public LemmDescription GetRusLemm(string word)
        {
            return lemmatizer.GetRusLemm(word);
        }

        public LemmDescription GetEngLemm(string word)
        {
            return lemmatizer.GetEngLemm(word);
        }
	}
}
