/*
 * Attaches to an Entry and forces its text into a fixed-length mask by inserting the mask's
 * literal characters where the user has not typed them. Setting Mask or MaskVarSimvol rebuilds a
 * map from index to literal character, so the two can be set in any order. On each text change the
 * handler first reports the raw text through EntryTextChanged, then trims over-long input and
 * inserts missing literals. Writing entry.Text back raises TextChanged again, so the handler
 * re-enters with its own output.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace RenteRo.Views.Common.Behaviors
{
    public class MaskedBehavior : Behavior<Entry>
    {
        #region Полномочия

        /// <summary>
        /// Позиции
        /// </summary>
        private IDictionary<int, char> _positions;

        #endregion Полномочия

        #region События

        /// <summary>
        /// Raised with the Entry's text on every change, before any trimming or insertion,
        /// including on the re-entrant calls caused by the handler's own writes.
        /// </summary>
        public event Action<string> EntryTextChanged;

        #endregion События

        #region Распорядители

        public string Mask
        {
            get { return _mask; }
            set
            {
                _mask = value;
                SetPositions();
            }
        }

        public char MaskVarSimvol
        {
            get { return _maskVarSimvol; }
            set
            {
                _maskVarSimvol = value;
                SetPositions();
            }
        }
        #endregion Распорядители

        #region Переопределенные методы

        /// <summary>
        /// Присоединение к Entry
        /// </summary>
        /// <param name="entry">Entry</param>
        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        /// <summary>
        /// Отсоединение от Entry
        /// </summary>
        /// <param name="entry">Entry</param>
        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        #endregion Переопределенные методы

        #region Методы

        /// <summary>
        /// Установите позиции
        /// </summary>
        private void SetPositions()
        {
            // An empty or null mask leaves _positions null, which turns masking off in the
            // handler.
            if (string.IsNullOrEmpty(Mask))
            {
                _positions = null;
                return;
            }

            var positions = new Dictionary<int, char>();
            for (var i = 0; i < Mask.Length; i++)
            {
                // Every character that is not the placeholder is a literal. With mask "__.__" and
                // placeholder '_', the map is {2: '.'}.
                if (Mask[i] != MaskVarSimvol)
                {
                    positions.Add(i, Mask[i]);
                }
            }

            _positions = positions;
        }

        /// <summary>
        /// Действие, которое происходит при изменении текста в Entry
        /// </summary>
        /// <param name="sender">Источник</param>
        /// <param name="args">TextChangedEventArgs</param>
        private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            var entry = sender as Entry;
            var text = entry.Text;

            EntryTextChanged?.Invoke(text);
            // Проверка выполняется здесь, потому что мы хотим уведомить
            // Пользователь о том, что текст изменился, даже если мы применяем маску,
            // ниже, если это необходимо.
            if (string.IsNullOrWhiteSpace(text) || _positions == null)
            {
                return;
            }

            // A non-null _positions implies a non-empty mask. Only the last character is dropped
            // per call; the write re-raises TextChanged, so longer excess is trimmed one character
            // per re-entry before the literals are applied.
            if (text.Length > _mask.Length)
            {
                entry.Text = text.Remove(text.Length - 1);
                return;
            }

            foreach (var position in _positions)
            {
                // Only positions the text already reaches are checked. A literal at the end is
                // therefore added once the user types past it, not before.
                if (text.Length >= position.Key + 1)
                {
                    var charAtPosition = position.Value.ToString();

                    if (text.Substring(position.Key, 1) != charAtPosition)
                    {
                        // With mask "__.__", typing "123" fails the check at index 2, and the text
                        // becomes "12.3". Later positions are compared against this
                        // already-modified text.
                        text = text.Insert(position.Key, charAtPosition);
                    }
                }
            }

            //Установите новый текст только после внесения всех изменений
            if (entry.Text != text)
            {
                entry.Text = text;
            }
        }

        #endregion Методы

        private char _maskVarSimvol = '_';
        private string _mask = string.Empty;
    }
}
