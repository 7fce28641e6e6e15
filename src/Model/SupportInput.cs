namespace WelmeTor.Model
{
    /// <summary>
    /// One input a projector offers: its display name and the PJLink source number that selects it.
    /// </summary>
    public class SupportInput
    {
        public SupportInput(string name, string sourceNumber)
        {
            Name = name;
            SourceNumber = sourceNumber;
        }

        public string Name { get; }

        public string SourceNumber { get; }
    }
}
