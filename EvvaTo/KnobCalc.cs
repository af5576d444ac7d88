/*
 * Abstract base for converting between a knob angle in degrees and a value. Subclasses supply both
 * directions and can read the Min and Max bounds set through the constructor or through SetMin and
 * SetMax.
 */
using System;

namespace EvvaTo {
    abstract class KnobCalc {
        // hält absolute Werte von Min Max, die von unseren Ber. benutzt werden es handelt sich um absolute GUI Werte
        protected double Min = 0;
        protected double Max = 0;

        /// <summary>
        /// Berechnet Value von der Angabe in degree
        /// </summary>
        public abstract double ValFromDeg(double deg);

        /// <summary>
        /// Berechnet Knob degree aus Value
        /// </summary>
        public abstract double DegFromVal(double val);

        public KnobCalc(double min, double max) {
            Min = min;
            Max = max;
        }

        public void SetMin(double min) {
            Min = min;
        }
        public void SetMax(double max) {
            Max = max;
        }

        /// <summary>
        /// Berechnet den Knob-Optik in Bogenmaß
        /// </summary>
        public double DegFromValRad(double val) {
            // Converts the angle from DegFromVal to radians: 90 degrees gives about 1.5708.
            double deg = DegFromVal(val);
            return deg * Math.PI / 180;
        }

    }
}
