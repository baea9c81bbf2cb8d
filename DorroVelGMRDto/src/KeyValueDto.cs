/*
 * Holds one string key and one string value, with no validation.
 */
namespace DorroVel.GMR.Dto
{
    public class KeyValueDto
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
