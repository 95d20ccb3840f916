/*
 * Declares an attribute for methods that may be applied several times and is inherited; it stores
 * a string as FDT and a ForceFullStates flag, which the one-argument constructor sets to false.
 */
#pragma warning disable 1591

namespace Facebook.Models.Annotations
{
	[global::System.AttributeUsage(global::System.AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
	public sealed class ContractAnnotationAttribute : global::System.Attribute
	{
        public ContractAnnotationAttribute([NotNull] string fdt) : this(fdt, false)
        {
        }

        public ContractAnnotationAttribute([NotNull] string fdt, bool forceFullStates)
		{
            this.FDT = fdt;
            this.ForceFullStates = forceFullStates;
		}

        public string FDT { get; private set; }

        public bool ForceFullStates
        {
            get;
            private set;
        }
	}
}
