using System.Text;
using Newtonsoft.Json;

namespace Core.Serialization
{
    /// <summary>
    /// Turns an object into the UTF-8 bytes of its JSON; errors come out as JsonSerializationException.
    /// </summary>
    public class JsonByteObjectConverter<T>
    {
        public byte[] ToBytes(T value) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
    }
}
