/*
 * Parameter pairs a name and a value with the ParameterType that decides where GetFullUri or
 * GetUnityWebRequest places it.
 */
namespace TeldeVik.RestClient
{
    public class Parameter
    {
        public string Name { get; set; }
        public object Value { get; set; }

        public ParameterType ParameterType { get; set; }

        public Parameter(string name, object value, ParameterType parameterType)
        {
            Name = name;
            Value = value;
            ParameterType = parameterType;
        }

        /// <summary>
        /// Produces the query-string form, for example "page=2"; a null Value gives "page=".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}={1}", Name, Value);
        }
    }
}
