/*
 * Holds one domain controller's name, its active flag and counters of successes and failures.
 */
using System.Threading;

namespace EvleTra.ActiveDirectoryJanitor
{
    public class AdjDomainController
    {
        #region Fields

        readonly string name;

        int failures;
        int successes;

        #endregion

        #region Constructors

        /// <summary>
        /// Name cannot change after construction, while Active remains settable.
        /// </summary>
        public AdjDomainController(string name, bool active)
        {
            this.name = name;
            Active = active;
        }

        #endregion

        #region Properties

        public bool ActiveNewValue { get; set; }

        public bool Active { get; set; }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public int Successes
        {
            get
            {
                return successes;
            }
            set
            {
                successes = value;
            }
        }

        public int Failures
        {
            get
            {
                return failures;
            }
            set
            {
                failures = value;
            }
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Interlocked makes the increment atomic, so counts from concurrent threads are not lost.
        /// The Successes and Failures setters assign the fields directly, without that guarantee.
        /// </summary>
        public void IncrementSuccess()
        {
            Interlocked.Increment(ref successes);
        }

        /// <summary>
        /// Same atomic increment as IncrementSuccess, applied to the failure count.
        /// </summary>
        public void IncrementFailure()
        {
            Interlocked.Increment(ref failures);
        }

        #endregion
    }
}
