namespace Pribevel.Shared.IO.Classes
{
    public class AttributeType
    {
        /// <summary>
        /// The kind of value an attribute holds.
        /// </summary>
        public enum ValueType
        {
            String,
            Integer,
            Double,
            Boolean,
            DateTime
        }

        public string Name { get; set; }

        public ValueType DataType { get; set; }
    }
}
