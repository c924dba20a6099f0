/*
 * Implements the same strategy contract as CachingCalculationStrategy but stores nothing: each
 * CalculateValue call invokes the delegate again and returns its fresh result.
 */
using System;
using Siemens.Automation.ComponentContracts;

namespace Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter
{
   [Private]
   class NonCachingCalculationStrategy<T> : ICachingCalculationStrategy<T>
   {
      private readonly Func<T> m_CalculateValue;

      internal NonCachingCalculationStrategy(Func<T> calculateValue)
      {
         if (calculateValue == null)
         {
            throw new ArgumentNullException("calculateValue");
         }
         m_CalculateValue = calculateValue;
      }
      T ICachingCalculationStrategy<T>.CalculateValue()
      {
         return m_CalculateValue.Invoke();
      }

      /// <summary>
      /// Left empty because there is no stored value to discard.
      /// </summary>
      void ICachingCalculationStrategy<T>.Invalidate()
      {
     
      }
   }
}
