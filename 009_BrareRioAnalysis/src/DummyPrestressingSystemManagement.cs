/*
 * Keeps prestressing systems in memory as number-and-name pairs, with no database behind them, and
 * reports itself always feasible. Create and import both advance one counter that starts at 1, so
 * numbers only grow and a deleted number is not handed out again.
 */
using BrareRio.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace BrareRio.Analysis
{
    public class DummyPrestressingSystemManagement : IPrestressingSystemManagment
    {
        public bool _isFeasible => true;

        string _name = "Prestressing System";
        int _number = 1;
        List<(int, string)> _systems = new List<(int, string)>();

        public IEnumerable<(int, string)> ListPrestressingSystems()
        {
            return _systems;
        }

        public bool CreatePrestressingSystem(out int number, out string name)
        {
            // The counter advances first, so the returned number, the stored number and the name all use
            // the incremented one; the first call returns, stores and names 2.
            number = ++_number;
            name = String.Format("{0} ({1})", _name, _number);

            // The stored pair keeps the plain base name, not the formatted name returned through
            // the out parameter.
            _systems.Add((_number, _name));

            return true;
        }

        public bool ImportPrestressingSystem()
        {
            // Import adds a system under the next number with the base name; no file or dialog is
            // involved.
            _number++;

            _systems.Add((_number, _name));

            return true;
        }

        public bool EditPrestressingSystem(int number, ref string name)
        {
            int index = _systems.FindIndex(s => s.Item1 == number);
            if (index < 0)
            {
                return false;
            }

            var element = _systems.ElementAt(index);
            element.Item2 = element.Item2 + ", edited";

            return true;
        }

        public bool DeletePrestressingSystems(IEnumerable<int> numbers)
        {
            bool success = true;

            // Each number is looked up afresh after earlier removals; a missing or repeated number
            // sets the result to false, but the remaining numbers are still removed.
            foreach (var number in numbers)
            {
                int index = _systems.FindIndex(s => s.Item1 == number);
                if (index < 0)
                {
                    success = false;
                }
                else
                {
                    _systems.RemoveAt(index);
                }
            }

            return success;
        }

        public string ValidatePrestressingSystem(int number)
        {
            // An empty string means no validation message, and this class never reports one.
            return String.Empty;
        }
    }
}
