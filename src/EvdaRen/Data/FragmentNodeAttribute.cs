/*
 * Parses a fragment's named text attribute as JSON with "image" and "type" keys into this struct.
 * A blank attribute or any exception yields a default value with both properties null, so callers
 * can read the properties without a try block.
 */
using Newtonsoft.Json;
using TFlex.Model;
using TFlex.Model.Model3D;

namespace WELBETOR.Plugins.Intergration.EvdaRen.Data
{
    struct FragmentNodeAttribute
    {
        [JsonProperty("image")]
        public string ImagePath { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }


        public static FragmentNodeAttribute FromFragment(Fragment3D fragment, string name)
        {
            try
            {
                string data = fragment.GetAttributes().GetTextAttribute(name);
                if (!string.IsNullOrWhiteSpace(data))
                {
                    return JsonConvert.DeserializeObject<FragmentNodeAttribute>(data);
                }
            }
            catch
            {
            }
            return new FragmentNodeAttribute();
        }
    }
}
