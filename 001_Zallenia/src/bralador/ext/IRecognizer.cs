/*
 * Contract for turning a FLAC file path into a GoogleResponse.
 */
using CUETools.Codecs;
using CUETools.Codecs.FLAKE;

namespace bralador.ext
{
    public interface IRecognizer
    {
        GoogleResponse RecognizeFlac(string flacpath);
    }
}
