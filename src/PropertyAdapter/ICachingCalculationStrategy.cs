/*
 * Covariant contract that computes a value of T and can invalidate it.
 */
using Siemens.Automation.ComponentContracts;

namespace Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter
{
    [Private]
    internal interface ICachingCalculationStrategy<out T>
    {
        T CalculateValue();
        void Invalidate();
    }
}
