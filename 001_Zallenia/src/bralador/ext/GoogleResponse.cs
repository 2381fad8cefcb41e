/*
 * Shapes of the recognizer's JSON reply. Opt-in serialization binds only members marked
 * JsonProperty, under their lowercase names, and VoiceText reads only the first hypothesis.
 */
using Newtonsoft.Json;

namespace bralador.ext
{
    [JsonObject(MemberSerialization.OptIn)]
    public class GoogleHypothesis
    {
        [JsonProperty]
        public string utterance { get; set; }

        [JsonProperty]
        public double confidence { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class GoogleResponse
    {
        [JsonProperty]
        public int status { get; set; }

        [JsonProperty]
        public string id { get; set; }

        [JsonProperty]
        public GoogleHypothesis[] hypotheses { get; set; }
    }
}
