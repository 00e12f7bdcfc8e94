namespace fallover
{
    /// <summary>
    /// Класс для таблицы приложений, которые загружены во флешку
    /// </summary>
    public class ApplicationStatus
    {
        /// <summary>
        /// Имя приложения
        /// </summary>
        public string AppName { get; set; }
        /// <summary>
        /// Статус: Stop, Run...
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// Версия приложения
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// Цвет в таблице:
        /// 0 - обычный черный,
        /// 1 - серый - статус неизвестен, как правило ответ не получен
        /// 2 - красный - ошибка
        /// </summary>
        public int StateColor { get; set; }
    }
}
