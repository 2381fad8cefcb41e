/*
 * SQLite row for an icon keyed by name. It holds base64 image data and a list of integer ids
 * stored in the single comma-separated idList column.
 */
using Nortetec.Extensions;
using SQLite;
using System.Text;

namespace Nortetec.Models.Mapping
{
    public class Icon
    {
        string _idList;
        [PrimaryKey]
        public string name { get; set; }
        public string base64 { get; set; }

        public string idList {
            get { return _idList;}
            set { _idList = value;}

        }

        /// <summary>
        /// Not stored as a column; it converts to and from idList on each access, e.g. ids {3, 7,
        /// 12} become "3,7,12". A null or empty idList reads as an empty array. A malformed entry,
        /// such as the blank in "1,,2", makes int.Parse throw.
        /// </summary>
        [Ignore]
        public int[] ids
        {
            get
            {
                if (!string.IsNullOrEmpty(_idList))
                {
                    string[] idSplit = idList.Split(',');
                    int[] parsedIds = new int[idSplit.Length];
                    for (int i = 0; i < idSplit.Length; i++)
                    {
                        parsedIds[i] = int.Parse(idSplit[i]);
                    }
                    return parsedIds;
                }
                else
                {
                    return new int[0];
                }
            }
            set
            {
                // Null input, or input that IsNullOrEmpty reports as empty, keeps the previous
                // idList.
                if (value != null && !value.IsNullOrEmpty())
                {
                    StringBuilder builder = new StringBuilder();
                    foreach (int i in value)
                    {
                        if (builder.Length > 0)
                        {
                            builder.Append(",");
                        }
                        builder.Append(i);
                    }
                    _idList = builder.ToString();

                }
            }
        }


    }
}
