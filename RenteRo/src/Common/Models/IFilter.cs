namespace RenteRo.Views.Common.Models
{
    /// <summary>
    /// Фильтр для панеле навигаций в общих чертах
    /// </summary>
    public interface IFilter
    {
        /// <summary>
        /// Индекс фильра
        /// </summary>
        int FilterIndex { get; set; }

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
