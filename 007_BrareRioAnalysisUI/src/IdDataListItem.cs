/*
 * Bindable list entry whose SourceNumber, Bookable and Designation can be exchanged with another
 * entry while each entry keeps its own Number. Entries can be sorted by Number through the nested
 * comparer. Setters raise PropertyChanged only on a real change. A change to SourceNumber or
 * Bookable also raises Reserved, because that read-only flag is computed from both.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrareRio.Analysis.UI
{
    public class IdDataListItem : INotifyPropertyChanged
    {
        private int _number;
        private int _sourceNumber;
        private string _designation;
        private bool _bookable;

        public int Number { get => _number;
            set {
                if (value == _number)
                    return;
                _number = value;
                NotifyPropertyChanged("Number");
            } }

        public int SourceNumber
        {
            get => _sourceNumber;
            set
            {
                if (value == _sourceNumber)
                    return;
                _sourceNumber = value;
                NotifyPropertyChanged("SourceNumber");
                // Reserved has no backing field, so bindings only see it change when it is
                // announced here.
                NotifyPropertyChanged("Reserved");
            }
        }

        /// <summary>
        /// For example, SourceNumber 0 with Bookable false gives true, while SourceNumber 4 gives
        /// false.
        /// </summary>
        public bool Reserved => SourceNumber == 0 && !Bookable;

        public string Designation
        {
            get => _designation;
            set
            {
                if (value == _designation)
                    return;
                _designation = value;
                NotifyPropertyChanged("Designation");
            }
        }

        public bool Bookable
        {
            get => _bookable;
            set
            {
                if (value == _bookable)
                    return;
                _bookable = value;
                NotifyPropertyChanged("Bookable");
                NotifyPropertyChanged("Reserved");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Exchanges two values through their refs. Here it is given backing fields, so no setter
        /// or equality check runs.
        /// </summary>
        protected static void SwapVal<T>(ref T a, ref T b) where T : struct
        {
            T t = b;
            b = a;
            a = t;
        }

        protected static void SwapObj<T>(ref T a, ref T b) where T : class
        {
            T t = b;
            b = a;
            a = t;
        }

        //The swap of the data items
        public static void ChangePlaces(IdDataListItem A, IdDataListItem B)
        {
            // Backing fields are swapped directly, so each affected property is then announced by
            // hand on both items. Number is not swapped: each position keeps its number while the
            // contents move.
            SwapVal(ref A._sourceNumber, ref B._sourceNumber);
            SwapVal(ref A._bookable, ref B._bookable);
            SwapObj(ref A._designation, ref B._designation);
            A.NotifyPropertyChanged("SourceNumber");
            B.NotifyPropertyChanged("SourceNumber");
            A.NotifyPropertyChanged("Reserved");
            B.NotifyPropertyChanged("Reserved");
            A.NotifyPropertyChanged("Bookable");
            B.NotifyPropertyChanged("Bookable");
            A.NotifyPropertyChanged("Designation");
            B.NotifyPropertyChanged("Designation");
        }

        public sealed class NumberComparer : IComparer<IdDataListItem>
        {
            public int Compare(IdDataListItem a, IdDataListItem b)
            {
                // Sorts ascending by Number; for example, 3 against 5 returns -1. Equal numbers
                // return 0, so their relative order after a sort is not fixed.
                if (a.Number == b.Number) return 0;
                if (a.Number > b.Number)
                    return 1;
                return -1;
            }
        }
    }
}
