namespace Jalledex
{
    /// <summary>
    /// Serialize and Deserialize must read and write the same fields in the same order so that both
    /// stay compatible.
    /// </summary>
    public interface ISerializable
    {
        /// <summary>
        /// 序列化
        /// </summary>
        void Serialize(SerializationInfo info, object context);
        /// <summary>
        /// 反序列化
        /// </summary>
        void Deserialize(SerializationInfo info, object context);
    }

}
