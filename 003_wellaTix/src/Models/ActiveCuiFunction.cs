/*
 * Holds one command entry for display and selection: an identifier, a label, icon paths and flags.
 * Only LName and IsVisible raise change notification, so bound views refresh when those two
 * change. Clone makes an independent copy carrying over all nine properties.
 */
using LanleTroAPI.Mvvm;

namespace wellaTix.Models
{
    using System;

    public class ActiveCuiFunction : VmBase, ICloneable
    {
        private bool _isVisible;
        private string _lName;

        /// <summary>
        /// Идентификатор. Совпадает с com-именем команды
        /// </summary>
        public string Name { get; set; }
        public string LName
        {
            get => _lName;
            set
            {
                _lName = value;
                OnPropertyChanged();
            }
        }

        public string SmallIconUrl { get; set; }

        public string BigIconUrl { get; set; }

        /// <summary>
        /// Продукт в названии которого был найден идентификатор
        /// </summary>
        public string ProductFor { get; set; }

        public bool IsMPCO { get; set; }
        public bool CanAddToRibbon { get; set; }
        public bool HasSubFunctions { get; set; }
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Copies every property into a new instance. The copy's LName and IsVisible setters raise
        /// their own change events, which nothing is bound to yet. Callers must cast the result
        /// back, because the return type is object.
        /// </summary>
        public object Clone()
        {
            var clone = new ActiveCuiFunction()
            {
                BigIconUrl = BigIconUrl,
                CanAddToRibbon = CanAddToRibbon,
                HasSubFunctions = HasSubFunctions,
                IsMPCO = IsMPCO,
                IsVisible = IsVisible,
                LName = LName,
                Name = Name,
                ProductFor = ProductFor,
                SmallIconUrl = SmallIconUrl
            };
            return clone;
        }
    }
}
