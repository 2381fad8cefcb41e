/*
 * Defines a lemmatizer contract that returns a word's lemma description, with separate lookups for
 * Russian and English.
 */
namespace LemmInterfaces
{
    public class LemmDescription
    {        
        public string NormalForm;
        public string Accusative;        
        public string PartOfSpeech;
    }

    public interface ILemmatizer
    {
        LemmDescription GetRusLemm(string word);
        LemmDescription GetEngLemm(string word);
    }
}
