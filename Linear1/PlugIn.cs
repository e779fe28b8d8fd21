/*
 * Scales a speed linearly between StartSpeed and MaxSpeed; Initialize sets the name and
 * description, and the speed properties must be set before calling Calculate.
 */
using System;

namespace Linear1
{
    [Serializable]
    public class PlugIn : MarshalByRefObject
    {
        public string Name { get; private set; }
        public string Description { get; set; }
        public double StartSpeed { get; set; }//In
        public double StopSpeed { get; set; }//In
        public double MaxSpeed { get; set; }//In
        public double MaxSpeedInFile { get; set; }

        public void Initialize()
        {
            Name = "Linear 1";
            Description = "Linear crack growth from start rev to max speed";
        }

        /// <summary>
        /// For example, start 1000, max 3000 and speed 2000 give 1000 / 2000 = 0.5; results are not
        /// clamped, so speeds outside the span fall below 0 or above 1.
        /// </summary>
        public double Calculate(double speed)
        {
            double range = this.MaxSpeed - this.StartSpeed;

            // A zero or negative span would divide by zero or invert the scale, so 0 is returned
            // instead.
            if (range <= 0)
            {
                //Failed.
                return 0.0;
            }

            return (speed - this.StartSpeed) / range;
        }

        public void PrintLoadedAssemblies()
        {
            CommonInterface.Helpers.PrintLoadedAssemblies();
        }
    }
}
