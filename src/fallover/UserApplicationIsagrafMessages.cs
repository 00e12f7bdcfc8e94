namespace fallover
{
    /// <summary>
    /// Сообщения об ошибках и предупреждениях Isagraf
    /// </summary>
    public class UserApplicationIsagrafMessages
    {
        /// <summary>
        /// All fields are kept as text, as they are shown in the table.
        /// </summary>
        public string DateTimeError { get; set; }
        public string TypeError { get; set; }
        public string CodeError { get; set; }
        public string ParameterError { get; set; }
        public string MessageError { get; set; }
    }
}
