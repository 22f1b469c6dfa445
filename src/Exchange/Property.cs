namespace talnerex.SPS.MailServers.Exchange
{
    /// <summary>
    /// A named Exchange property, such as "urn:schemas:httpmail:subject".
    /// </summary>
    public abstract class Property
    {
        protected Property(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The full name: namespace and local name.
        /// </summary>
        public string Name { get; private set; }

        internal abstract object UntypedValue { get; }
    }

    /// <summary>
    /// A property with its typed value (string, int, bool, DateTime or byte[]).
    /// </summary>
    public class Property<T> : Property
    {
        public Property(string name, T value) :
            base(name)
        {
            Value = value;
        }

        public T Value { get; private set; }

        internal override object UntypedValue
        {
            get { return Value; }
        }
    }
}
