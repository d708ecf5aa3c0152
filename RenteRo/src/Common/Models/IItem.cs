namespace RenteRo.Views.Common.Models
{
    /// <summary>
    /// Интерфейс для элементов карточек 
    /// Исключает дублирование данных
    /// </summary>
    public interface IItem
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        long Id { get; }
        string SyncKey { get; set; }        // Ключ Синхронизации
    }
}
