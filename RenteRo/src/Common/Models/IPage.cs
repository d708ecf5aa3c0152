namespace RenteRo.Views.Common.Models
{
    /// <summary>
    /// Интерфейс для страниц приложения
    /// </summary>
    public interface IPage
    {
        string Title { get; set; }
        string TitleExternal { get; set; }
        void Update();
    }
}
