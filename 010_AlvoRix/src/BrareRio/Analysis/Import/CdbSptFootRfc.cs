/*
 * Wraps one raw footing reinforcement record and exposes its fields through typed accessors.
 * setData stores the record and converts its numeric m_type into FootingReinforcementType. The
 * number passed to the constructor stays as SptNumber and is not taken from the record. getAs
 * copies the record's fixed float buffer into a list, limited both by the record's own count and
 * by the buffer length found through reflection.
 */
using BrareRio.Integration;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace BrareRio.Analysis.Import
{
    public class CdbSptFootRfc
    {
        [Flags]
        public enum FootingReinforcementType
        {
            Undefined = 0,
            LowerXdir,
            LowerYdir,
            UpperXdir,
            UpperYdir,
            /// <summary>
            /// Values jump from 4 to 11; the cast in setData keeps any number, so a type outside
            /// these names is still stored as its raw value.
            /// </summary>
            SleeveHorizontalXdir = 11,
            SleeveVerticalXdir,
            SleeveHorizontalYdir,
            SleeveVerticalYdir,
        }

        /// <summary>
        /// Set only by the constructor; setData leaves it unchanged.
        /// </summary>
        private int m_nr;
        private FootingReinforcementType m_type;
        private AlvoRix.cs_gpt_frr m_data;

        public CdbSptFootRfc(int id = 0)
        {
            m_nr = id;
            m_type = FootingReinforcementType.Undefined;
            m_data = new AlvoRix.cs_gpt_frr();
        }

        public int SptNumber
        {
            get { return this.m_nr; }
        }

        public AlvoRix.cs_gpt_frr Data
        {
            get { return this.m_data; }
        }

        public FootingReinforcementType TypeOfReinforcement
        {
            get { return this.m_type; }
        }

        /// <summary>
        /// Comes from the record's m_id, unlike SptNumber, which keeps the constructor's value.
        /// </summary>
        public int Id
        {
            get { return this.m_data.m_id; }
        }

        public int Nas
        {
            get { return this.m_data.m_n_as; }
        }

        public int Ir1
        {
            get { return this.m_data.m_ir1; }
        }

        public int Ir2
        {
            get { return this.m_data.m_ir2; }
        }

        public double Xoff
        {
            get { return this.m_data.m_xoff; }
        }

        public double Yoff
        {
            get { return this.m_data.m_yoff; }
        }

        public double Res1
        {
            get { return this.m_data.m_res1; }
        }

        public double Res2
        {
            get { return this.m_data.m_res2; }
        }

        public unsafe System.Collections.Generic.List<double> getAs()
        {
            // Clamps the record's count to 0..capacity so the loop stays inside the buffer; e.g.
            // m_n_as = 7 with capacity 5 reads 5 values, and m_n_as = -2 reads none.
            int count = System.Math.Max(0, System.Math.Min(m_data.m_n_as, asCapacity()));
            var result = new System.Collections.Generic.List<double>(count);
            // Pins the fixed buffer so it can be read through a float pointer.
            fixed (float* d = &m_data.m_as.FixedElementField)
            {
                for (int i = 0; i < count; ++i)
                {
                    result.Add(d[i]);
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the buffer length from FixedBufferAttribute, or else from the size of the buffer
        /// struct, so it follows the struct's declared size. If the field is not found it returns
        /// 0, and getAs is then empty.
        /// </summary>
        private static int asCapacity()
        {
            FieldInfo field = typeof(AlvoRix.cs_gpt_frr).GetField("m_as", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            FixedBufferAttribute attr = field?.GetCustomAttribute<FixedBufferAttribute>();
            return attr != null ? attr.Length : (field != null ? System.Runtime.InteropServices.Marshal.SizeOf(field.FieldType) / sizeof(float) : 0);
        }

        public void setData(AlvoRix.cs_gpt_frr data)
        {
            this.m_data = data;
            this.m_type = (FootingReinforcementType)m_data.m_type;
        }


    }
}
