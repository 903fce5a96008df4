namespace dalnetix.UI.Components.Meter
{
    using System;

    /// <summary>
    /// Defines gauge utilities to support operations and extensions on gauge components.
    /// </summary>
    public abstract class BaseGaugeCalculator : IGaugeCalculation, IGaugeCalibration
    {
        private EventHandler<MeterEventArgs> changeEvent;
        private Double startBound;
        private Double lowerBound;
        private Double upperBound;
        private Double range;
        private Double pitch;
        
        /// <summary>
        /// Initializes a new instance of the BaseGaugeCalculator class.
        /// </summary>
        /// <param name="range">Defines the physical range of the gauge.</param>
        /// <param name="upperBound">Defines the upper bound of the gauge.</param>
        public BaseGaugeCalculator(Double range, Double upperBound)
            : this(range, 0, upperBound)
        {
        }
        /// <summary>
        /// Initializes a new instance of the BaseGaugeCalculator class.
        /// </summary>
        /// <param name="range">Defines the physical range of the gauge.</param>
        /// <param name="lowerBound">Defines the lower bound of the gauge.</param>
        /// <param name="upperBound">Defines the upper bound of the gauge</param>
        public BaseGaugeCalculator(Double range, Double lowerBound, Double upperBound)
        {
            // validate upper bound
            if(upperBound <= lowerBound)
            {
                // Equal bounds are rejected. The parameter name is upperBound even when the lower
                // bound is at fault, here and in CheckBounds.
                throw new ArgumentException("Upper bound must be greater than lower bound.", "upperBound");
            }

            // set bounds
            this.range = range;
            // The gauge starts at the upper bound. Fields are set before the virtual
            // CalculatePitch call, which in a derived override runs before the derived constructor
            // body.
            this.startBound = upperBound;
            this.upperBound = upperBound;
            this.lowerBound = lowerBound;

            // calculate pitch.
            this.CalculatePitch();
        }

        #region IGaugeCalculator

        /// <summary>
        /// Occurs when bounds are changed. The event creator should check bounds 
        /// before returning, and handle accordingly.
        /// </summary>
        public event EventHandler<MeterEventArgs> ChangeEvent
        {
            // Subscribes without a lock. If another thread replaced the list between the read and
            // the swap, the exchange fails and the combine is retried, so no concurrent
            // subscription is lost.
            add
            {
                EventHandler<MeterEventArgs> __original;
                EventHandler<MeterEventArgs> __computed;
                do
                {
                    __original = this.changeEvent;
                    __computed = (EventHandler<MeterEventArgs>)Delegate.Combine(__original, value);
                } while ((object)System.Threading.Interlocked.CompareExchange(ref this.changeEvent, __computed, __original) != (object)__original);
            }
            // Same retry loop for removal. Removing a handler that is not in the list leaves the
            // list unchanged.
            remove
            {
                EventHandler<MeterEventArgs> __original;
                EventHandler<MeterEventArgs> __computed;
                do
                {
                    __original = this.changeEvent;
                    __computed = (EventHandler<MeterEventArgs>)Delegate.Remove(__original, value);
                } while ((object)System.Threading.Interlocked.CompareExchange(ref this.changeEvent, __computed, __original) != (object)__original);
            }
        }

        /// <summary>
        /// Gets or sets the starting bound of the gauge.
        /// </summary>
        public Double StartBoundary
        {
            get { return this.startBound; }
            // Not validated against the bounds, and setting it raises no change event.
            set { this.startBound = value; }
        }
        /// <summary>
        /// Gets or sets the lower bounds of the gauge.
        /// </summary>
        public virtual Double LowerBound
        {
            get { return this.lowerBound; }
            set
            {
                // Validated before assigning, so a rejected value leaves bounds and pitch
                // unchanged and raises no event. NaN passes because comparisons with it are false.
                this.CheckBounds(value, this.upperBound);
                this.lowerBound = value;
                this.CalculatePitch();
                // Raised after pitch is recalculated, so listeners read the new pitch.
                this.RaiseChange(new MeterEventArgs(this.BoundExceeded, value, this.upperBound));
            }
        }
        /// <summary>
        /// Gets or sets the upper bound of the gauge.
        /// </summary>
        public virtual Double UpperBound
        {
            get { return this.upperBound; }
            set
            {
                this.CheckBounds(this.lowerBound, value);
                this.upperBound = value;
                this.CalculatePitch();
                this.RaiseChange(new MeterEventArgs(this.BoundExceeded, this.lowerBound, value));
            }
        }
        /// <summary>
        /// Gets or sets the physical range of the gauge.
        /// </summary>
        public virtual Double Range
        {
            get { return this.range; }
            // Setting the range does not recompute Pitch; only the bound setters refresh it.
            set { this.range = value; }
        }
        /// <summary>
        /// Gets the physical interval that represents 1 degree in the gauge.
        /// </summary>
        public virtual Double Pitch
        {
            get { return this.pitch; }
            protected set { this.pitch = value; }
        }
        /// <summary>
        /// Gets indication if calculator is capable of scaling.
        /// </summary>
        public Boolean MayScale
        {
            get { return this.MayDecreaseScale || this.MayIncreaseScale; }
        }
        /// <summary>
        /// Gets indication if calculator is capable of decreasing scale.
        /// </summary>
        public virtual Boolean MayDecreaseScale
        {
            get { return false; }
        }
        /// <summary>
        /// Gets indication if calculator is capable of increasing scale.
        /// </summary>
        public virtual Boolean MayIncreaseScale
        {
            get { return false; }
        }
        /// <summary>
        /// Gets the scale factor of the calculator.
        /// </summary>
        public virtual Double ScaleFactor
        {
            // Fixed at 1 in the base class; the setter ignores the value.
            get { return 1; }
            set { }
        }
        /// <summary>
        /// Gets an indication whether calculation has been calibrated since last calibration check.
        /// </summary>
        public virtual Boolean CalibrationChanged
        {
            get { return false; }
        }
        /// <summary>
        /// Gets an indication if the last calculation exceeded the bounds of the gauge.
        /// </summary>
        public Boolean BoundExceeded
        {
            // The base beyond-bound checks return false, so this stays false unless a subclass
            // overrides them.
            get { return this.IsBeyondLowerBound || this.IsBeyondUpperBound; }
        }
        /// <summary>
        /// Gets an indication if the last calculation was beyond the lower bound.
        /// </summary>
        public virtual Boolean IsBeyondLowerBound
        {
            get { return false; }
        }
        /// <summary>
        /// Gets an indication if the last calculation was beyond the upper bound.
        /// </summary>
        public virtual Boolean IsBeyondUpperBound
        {
            get { return false; }
        }
        /// <summary>
        /// Gets an indication if the last calculation was above the lower bound, but below the upper bound;
        /// however, the difference between the previous calculation and the most recent was below the minimum step.
        /// </summary>
        public virtual Boolean IsOscillating 
        {
            get { return false; }
        }
        /// <summary>
        /// Calculates the gauge position.
        /// </summary>
        /// <param name="value">Defines the value to refer to in calculation.</param>
        public abstract Double Calculate(Double value);
        /// <summary>
        /// Calibrates the calculator given a known safe bound.
        /// </summary>
        /// <param name="value">Defines a sample bound.</param>
        public abstract void Calibrate(Double value);

        /// <summary>
        /// Calculates the pitch of the gauge.
        /// </summary>
        protected virtual void CalculatePitch()
        {
            // Pitch uses only the upper bound, not the span from the lower bound. Range 270 with
            // upper 90 gives 3, even when lower is -30. A zero upper bound yields 0 instead of
            // dividing.
            this.pitch = this.upperBound != 0d ? range/this.upperBound : 0d;
        }
        /// <summary>
        /// Checks the given bounds to determine whether they are valid.
        /// </summary>
        /// <param name="lower">Defines lower bound.</param>
        /// <param name="upper">Defines upper bound.</param>
        protected virtual void CheckBounds(Double lower, Double upper)
        {
            if(lower >= upper)
            {
                throw new ArgumentOutOfRangeException("upperBound", "Upper bound must be greater than lower bound.");
            }
        }
        /// <summary>
        /// Notify listeners that the gauge has changed.
        /// </summary>
        /// <param name="args">Defines event data.</param>
        protected void RaiseChange(MeterEventArgs args)
        {
            // The local copy keeps a concurrent unsubscribe from nulling the handler between the
            // check and the call.
            EventHandler<MeterEventArgs> eventHandler = this.changeEvent;
            if(eventHandler != null)
            {
                eventHandler(this, args);
            }
        }
        #endregion
    }
}
