namespace fallover
{
    /// <summary>
    /// Класс для таблицы всех маршрутов
    /// </summary>
    public class Route
    {
        /// <summary>
        /// Row number kept as text, as it is shown in the table.
        /// </summary>
        public string Num { get; set; } // номер строки
        public string Subnet { get; set; }
        public string Mask { get; set; }
        public string Gateway { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// Класс для таблицы всех разрешенных IP-адресов
    /// </summary>
    public class AllowedIP
    {
        public string Num { get; set; }
        public string IP { get; set; }
        public string Mask { get; set; }
        public string Interface { get; set; }
        /// <summary>
        /// Unlike Route.Status, this is a flag rather than text.
        /// </summary>
        public bool Status { get; set; }
    }

}
