namespace Umbar_3.Classes
{
    using System.Collections.Generic;
    using System.Linq;
    using HtmlAgilityPack;

    /// <summary>
    ///     Класс расширения для HtmlNode
    /// </summary>
    public static class HtmlNodeExtensions
    {
        #region Public Methods and Operators

        /// <summary>
        ///     Метод расширения вернущий HtmlNode по name
        /// </summary>
        /// <param name="parent">Объект расширения</param>
        /// <param name="name">Имя тэга</param>
        /// <returns>Коллекция HtmlNode</returns>
        public static IEnumerable<HtmlNode> GetElementsByName(this HtmlNode parent, string name)
        {
            return parent.Descendants().Where(node => node.Name == name);
        }

        /// <summary>
        ///     Метод расширения вернущий HtmlNode по Id
        /// </summary>
        /// <param name="parent">Объект расширения</param>
        /// <param name="name">ID</param>
        /// <returns>Один HtmlNode</returns>
        public static HtmlNode GetElementByID(this HtmlNode parent, string name)
        {
            return parent.Descendants().Where(node => node.Id == name).FirstOrDefault();
        }

        public static IEnumerable<HtmlNode> GetElementsByTagName(this HtmlNode parent, string name)
        {
            return parent.Descendants(name);
        }

        #endregion
    }
}
