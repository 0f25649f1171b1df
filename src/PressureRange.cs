/*
 * Holds a pressure range as Down and Up bounds in one Unit. Span is Up minus Down and is negative
 * when Up is below Down, a case that ModbusSensor.SetShift handles separately.
 */
using System;
using System.Xml.Serialization;

namespace Oblador.BusSens
{
    [Serializable]
    public struct PressureRange
    {
        [XmlAttribute("Up")]
        public double Up;

        [XmlAttribute("Down")]
        public double Down;

        [XmlAttribute("Unit")]
        public PressureUnit Unit;

        [XmlIgnore]
        public double Span
        {
            get { return Up - Down; }
        }

        public PressureRange(double down, double up, PressureUnit unit)
        {
            Up = up;
            Down = down;
            Unit = unit;
        }
    }
}
