namespace Fuu.Classes
{
    /// <summary>
    /// Holds one named flasher setting; both name and value are kept as plain strings.
    /// </summary>
    public class FlasherParameter
    {
        /// <summary>
        /// Used to store the parameter's name
        /// </summary>
        public string ParameterName { get; set; }
        /// <summary>
        /// Used to store the parameter's vqlue
        /// </summary>
        public string ParameterValue { get; set; }
    }
}
