/*
 * Converts pending station edits to and from a flat JSON form with one key per field. NoteData
 * extends ChargingStation with image, connector and deletion data, and its attribute binds it to
 * CsNoteDataConverter. WriteJson writes an existing station's address, details and nortetec_data
 * as dotted keys. It writes a new station as a full object wrapped in a "newcs" member, after
 * filling in defaults. ReadJson splits each key on '.', reads the value's "data" member and routes
 * it to a nested property, the image list, the connectors, is_Active or a top-level property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Nortetec.Extensions;
using Nortetec.Models.Generic;
using Nortetec.Models.Station;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Nortetec.Models.Note
{

    /// <summary>
    /// images_return, hasNoteData and newcs are JsonIgnore, so the converter's property loop never
    /// writes them. images_return collects the images that ReadJson decodes. hasNoteData is set
    /// once ReadJson applies a field, connector or is_Active entry. newcs switches WriteJson to the
    /// new-station format.
    /// </summary>
    [JsonConverter(typeof(CsNoteDataConverter))]
    public class NoteData : ChargingStation
    {

        public ImageContainer images { get; set; }
        public ConnectorContainer connectors { get; set; }

        [JsonIgnore]
        public List<Image> images_return { get; set; }
        [JsonIgnore]
        public bool hasNoteData { get; set; }

        public DeleteCs deletecs { get; set; }

        [JsonIgnore]
        public bool newcs { get; set; }

        public NoteData()
        {
            hasNoteData = false;
            newcs = false;
        }

        public NoteData(ChargingStation station) : this()
        {
            setDataFromChargingStation(station);
        }

        /// <summary>
        /// Each property of the station's runtime type is read and set on this object, so station
        /// must be a ChargingStation or NoteData whose properties NoteData also has. The copy is
        /// shallow: reference values such as lists are shared with the source.
        /// </summary>
        public void setDataFromChargingStation(ChargingStation station)
        {
            foreach (PropertyInfo info in station.GetType().GetRuntimeProperties())
            {
                if (info.GetType() != typeof(List<Connector>)
                    && info.GetType() != typeof(List<Image>)
                    && info.GetType() != typeof(NoteData))
                {
                    info.SetValue(this, info.GetValue(station));
                }
            }
        }

    }

    public class CsNoteDataConverter : JsonConverter
    {

        /// <summary>
        /// ignore holds top-level properties that the plain branch of WriteJson never writes.
        /// cascade holds nested objects that an existing station writes as one dotted key per
        /// sub-property, and that ReadJson rebuilds from dotted keys.
        /// </summary>
        List<string> ignore = new List<string> { "release", "lastUpdate" };
        List<string> cascade = new List<string> { "address", "details", "nortetec_data" };


        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            NoteData cs = value as NoteData;
            if (cs != null)
            {

                // For a new station the output becomes {"newcs": {...}}, and the outer object is
                // closed after the inner one. The defaults below are written into cs itself, so
                // serializing changes the caller's NoteData.
                if (cs.newcs)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName("newcs");

                    // These are created when null, so they are written as empty values instead of
                    // being skipped.
                    if (cs.payments == null) cs.payments = new List<string>();
                    if (cs.nortetec_data == null) cs.nortetec_data = new NortetecData();
                    if (cs.details == null) cs.details = new Details();

                    // Blank or whitespace-only strings in details are set to null before details
                    // is written.
                    foreach (PropertyInfo detailInfo in cs.details.GetType().GetRuntimeProperties())
                    {
                        if (String.IsNullOrWhiteSpace(detailInfo.GetValue(cs.details) as string)) detailInfo.SetValue(cs.details, null);
                    }

                    // Empty availability fields are sent as "UNKNOWN".
                    if (cs.nortetec_data.open24h == null || cs.nortetec_data.open24h.Length == 0) cs.nortetec_data.open24h = "UNKNOWN";
                    if (cs.nortetec_data.freeForCharge == null || cs.nortetec_data.freeForCharge.Length == 0) cs.nortetec_data.freeForCharge = "UNKNOWN";

                    // is_Active must already be set here. A missing validationDate becomes the
                    // current UTC time in the form yyyy-MM-ddTHH:mm:ssZ.
                    if (cs.is_Active.note == null || cs.is_Active.note.Length == 0) cs.is_Active.note = "";
                    if (cs.is_Active.validationDate == null || cs.is_Active.validationDate.Length == 0)
                        cs.is_Active.validationDate = DateTime.Now.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'");

                    // Every new station is sent with a fresh lifecycle state stamped with the
                    // current time and the value "tmp", replacing any earlier state.
                    cs.lifecyclestate = new Lifecyclestate();
                    cs.lifecyclestate.date = DateTime.Now.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'");

                    cs.lifecyclestate.value = "tmp";
                }

                writer.WriteStartObject();

                // Each property takes the first branch that matches. The branches are cascade
                // flattening (existing stations only), the connectors array (new stations only)
                // and plain serialization. Null values are never written.
                foreach (PropertyInfo info in cs.GetType().GetRuntimeProperties())
                {
                    object prop = info.GetValue(cs);

                    // For example, nortetec_data with open24h "YES" is written as
                    // "nortetec_data.open24h": "YES". Null and JsonIgnore sub-properties are
                    // skipped.
                    if (prop != null && cascade.Contains(info.Name) && !cs.newcs)
                    {
                        foreach (PropertyInfo subInfo in prop.GetType().GetRuntimeProperties())
                        {
                            object sub = subInfo.GetValue(prop);
                            if (sub != null && subInfo.GetCustomAttribute(typeof(JsonIgnoreAttribute)) == null)
                            {
                                writer.WritePropertyName(info.Name + "." + subInfo.Name);
                                serializer.Serialize(writer, sub);
                            }
                        }

                    }
                    else if (prop != null && info.Name.Equals("connectors") && cs.newcs)
                    {
                        writer.WritePropertyName(info.Name);
                        writer.WriteStartArray();
                        ConnectorContainer container = prop as ConnectorContainer;

                        if (!container.created.IsNullOrEmpty())
                        {
                            foreach (Connector con in container.created)
                            {
                                writer.WriteStartObject();
                                foreach (PropertyInfo conInfo in con.GetType().GetRuntimeProperties())
                                {

                                    if (conInfo.GetCustomAttribute(typeof(JsonIgnoreAttribute)) == null)
                                    {
                                        object conValue = conInfo.GetValue(con);
                                        if (conValue != null)
                                        {
                                            writer.WritePropertyName(conInfo.Name);
                                            serializer.Serialize(writer, conValue);
                                        }
                                    }
                                }

                                writer.WriteEndObject();
                            }
                        }
                        writer.WriteEndArray();
                    }
                    else if (prop != null && info.GetCustomAttribute(typeof(JsonIgnoreAttribute)) == null && !ignore.Contains(info.Name))
                    {
                        // nortetec_id is written only for a new station.
                        if (info.Name == "nortetec_id")
                        {
                            //make an exception for nortetec_id, it's not needed in normal json, but we need it here.
                            if (cs.newcs)
                            {
                                writer.WritePropertyName(info.Name);
                                serializer.Serialize(writer, prop);
                            }

                        }
                        else
                        {
                            writer.WritePropertyName(info.Name);
                            serializer.Serialize(writer, prop);

                        }

                    }
                }

                writer.WriteEndObject();

                if (cs.newcs) writer.WriteEndObject();

            }
        }




        /// <summary>
        /// Builds a new NoteData from an object whose keys name fields and whose values carry the
        /// content under "data", e.g. {"details.x": {"data": "v"}}. existingValue is not used, and
        /// entries are applied in document order.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject obj = JObject.Load(reader);
            NoteData cs = new NoteData();

            foreach (KeyValuePair<string, JToken> pair in obj)
            {

                // A key without a dot has one part. Cascade keys must be dotted, because key[1] is
                // read for them.
                string[] key = pair.Key.Split('.');

                if (cascade.Contains(key[0]))
                {
                    var type = cs.GetType();
                    var cascadeProperty = type.GetRuntimeProperty(key[0]);

                    // A fresh instance is used only while the nested object is still null, so
                    // "details.a" and "details.b" both land in the same object. The nested type
                    // needs a parameterless constructor, and key[1] must name one of its
                    // properties.
                    var cascadeObj = Activator.CreateInstance(cascadeProperty.PropertyType);

                    if (cascadeProperty.GetValue(cs) != null) cascadeObj = cascadeProperty.GetValue(cs);

                    var childProperty = cascadeProperty.PropertyType.GetRuntimeProperty(key[1]);
                    object val = null;

                    // languages data is read as a dictionary of Details. Every other sub-property
                    // takes the data as a string, so it must be a string property. A null result
                    // leaves the sub-property unchanged.
                    if (childProperty.Name == "languages") {
                        val = pair.Value.Value<JToken>("data").ToObject<Dictionary<string, Details>>();
                    } else
                    {
                        val = pair.Value.Value<JToken>("data").Value<string>();
                    }
                    if (val != null) childProperty.SetValue(cascadeObj, val);
                    cascadeProperty.SetValue(cs, cascadeObj);
                    cs.hasNoteData = true;
                }
                else if (key[0] == "images")
                {
                    // Image entries do not set hasNoteData. Created images are handled first and
                    // get a download uri built from CsNoteAttachmentUrl, with the id as {0} and
                    // the name as {1}.
                    if (pair.Value["data"] != null)
                    {
                        JToken created = pair.Value.Value<JToken>("data")["created"];

                        if (created != null)
                        {
                            foreach (JToken token in created)
                            {
                                Image img = new Image();
                                string source = token["id"].Value<string>();
                                string name = token["name"].Value<string>();
                                img.name = name;
                                img.source = source;
                                img.uri = new Uri(String.Format(Config.Backend.CsNoteAttachmentUrl, source, name));
                                img.newOrRemoved = ImageNewOrRemoved.New;

                                if (cs.images_return == null) cs.images_return = new List<Image>();
                                cs.images_return.Add(img);
                            }
                        }

                        JToken removed = pair.Value.Value<JToken>("data")["removed"];
                        if (removed != null)
                        {
                            foreach (JToken token in removed)
                            {
                                Image img = new Image();
                                string source = token["id"].Value<string>();
                                string name = null;
                                // A removed entry's name is either a plain string or an object
                                // whose "attachment" member holds it. Reading an object as a
                                // string throws, and that selects the second form.
                                try
                                {
                                    name = token["name"].Value<string>();

                                }
                                catch
                                {
                                    name = token["name"].Value<JObject>().Value<string>("attachment");
                                }

                                img.source = source;
                                img.name = name;
                                img.newOrRemoved = ImageNewOrRemoved.Removed;

                                if (cs.images_return == null) cs.images_return = new List<Image>();

                                // A removed image whose name matches an earlier one is merged. For
                                // example, "p.jpg" created and then removed leaves a single p.jpg
                                // entry marked Removed that keeps its uri. Removed images with no
                                // match are added without a uri.
                                Image prev = cs.images_return.Find(i => i.name.Equals(img.name));
                                if (prev != null)
                                {
                                    prev.newOrRemoved = ImageNewOrRemoved.Removed;
                                }
                                else {
                                    cs.images_return.Add(img);
                                }
                            }
                        }


                    }

                }
                else if (key[0] == "connectors")
                {
                    cs.connectors = new ConnectorContainer();
                    // Nulls in the data are skipped, so they leave the container's properties as
                    // constructed. The serializer is shared, so the setting is switched back to
                    // Include afterwards.
                    serializer.NullValueHandling = NullValueHandling.Ignore;
                    serializer.Populate(pair.Value.Value<JToken>("data").CreateReader(), cs.connectors);
                    serializer.NullValueHandling = NullValueHandling.Include;
                    cs.hasNoteData = true;
                }
                else if (key[0] == "is_Active")
                {

                    // is_Active is replaced even when there is no data, but hasNoteData is set
                    // only when data exists.
                    cs.is_Active = new IsActive();
                    if (pair.Value["data"] != null)
                    {
                        var val = pair.Value.Value<JToken>("data");
                        if (val["value"] != null)
                        {
                            // The value is parsed from its text, so 1 and "1" both give 1; a
                            // non-integer throws FormatException.
                            String value = val["value"].ToString();
                            cs.is_Active.value = Int32.Parse(value);
                        }

                        if (val["validationDate"] !=null)
                        {
                            cs.is_Active.validationDate = val["validationDate"].ToString();
                        }

                        if (val["note"] != null)
                        {
                            cs.is_Active.note = val["note"].ToString();
                        }
                        cs.hasNoteData = true;
                    }

                }

                else if (key[0] != "nortetec_id")
                {
                    var property = cs.GetType().GetRuntimeProperty(key[0]);
                    var propertyValue = Activator.CreateInstance(property.PropertyType);
                    serializer.Populate(pair.Value.Value<JToken>("data").CreateReader(), propertyValue);
                    property.SetValue(cs, propertyValue);
                    cs.hasNoteData = true;
                }

            }

            return cs;
        }

        /// <summary>
        /// Json.NET routes NoteData here through the class attribute. This check covers CsNote and
        /// its subtypes when the converter is passed to a serializer.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return typeof(CsNote).GetTypeInfo().IsAssignableFrom(objectType.GetTypeInfo());
        }
    }

}
