/*
 * Holds a temperature range as Down and Up bounds stored as XML attributes. Span is Up minus Down,
 * and the constructor takes the lower bound first.
 */
using System;
using System.Xml.Serialization;

namespace Oblador.BusSens
{
    [Serializable]
    public struct TemperatureRange
    {
        [XmlAttribute("Up")]
        public double Up;

        [XmlAttribute("Down")]
        public double Down;

        [XmlIgnore]
        public double Span
        {
            get { return Up - Down; }
        }

        public TemperatureRange(double down, double up)
        {
            Up = up;
            Down = down;
        }
    }
}
