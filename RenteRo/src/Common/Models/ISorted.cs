namespace RenteRo.Views.Common.Models
{
    /// <summary>
    /// Сортировка для панеле навигаций в общих чертах
    /// </summary>
    public interface ISorted
    {
        /// <summary>
        /// Индекс сортировки
        /// </summary>
        int SortedIndex { get; set; }

        /// <summary>
        /// На обновление данных 
        /// </summary>
        void Update();

        /// <summary>
        /// Очищает вью от карточек
        /// </summary>
        void Clean();
    }
}
