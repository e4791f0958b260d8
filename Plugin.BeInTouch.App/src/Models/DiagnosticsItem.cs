/*
 * Describes one diagnostics entry by a name, a status and free-text information. It also turns the
 * status into a brush for display: green for Ok, red for Error, yellow for anything else.
 */
using Plugin.BeInTouch.App.Enums;
using System.Windows.Media;

namespace Plugin.BeInTouch.App.Models
{
    /// <summary>
    /// Элемент диагностики.
    /// </summary>
    public class DiagnosticsItem
    {
        /// <summary>
        /// The three colors are fixed RGB values per instance and are read only by
        /// StatusColorBrush.
        /// </summary>
        private readonly Color _red = Color.FromRgb(237, 88, 1);
        private readonly Color _green = Color.FromRgb(112, 185, 108);
        private readonly Color _yellow = Color.FromRgb(255, 168, 0);

        /// <summary>
        /// Наименование.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Статус.
        /// </summary>
        public DiagnosticsStatus Status { get; set; }

        /// <summary>
        /// Цвет статуса.
        /// </summary>
        public SolidColorBrush StatusColorBrush
        {
            // Each read builds a new SolidColorBrush, so two reads never return the same brush
            // object.
            get
            {
                if (Status == DiagnosticsStatus.Ok)
                {
                    return new SolidColorBrush(_green);
                }

                if (Status == DiagnosticsStatus.Error)
                {
                    return new SolidColorBrush(_red);
                }

                // Every status other than Ok and Error falls through to yellow, including values
                // that have no name in the enum.
                return new SolidColorBrush(_yellow);
            }
        }

        /// <summary>
        /// Информация.
        /// </summary>
        public string Information { get; set; }
    }
}
