/*
 * Wraps a value-producing delegate so that it runs only when no valid cached result exists;
 * CalculateValue returns the stored result until Invalidate clears the flag, and the next call
 * then recomputes.
 */
using System;
using Siemens.Automation.ComponentContracts;

namespace Siemens.Automation.Vci.ViewModel.UI.PropertyAdapter
{
   [Private]
   class  CachingCalculationStrategy<T> : ICachingCalculationStrategy<T>
   {
      private readonly Func<T> m_CalculateValue;
      private bool m_CacheIsValid;
      private T m_CachedValue;

      internal CachingCalculationStrategy(Func<T> calculateValue)
      {
         if (calculateValue == null)
         {
            throw new ArgumentNullException("calculateValue");
         }
         m_CalculateValue = calculateValue;
         m_CacheIsValid = false;
         m_CachedValue = default(T);
      }

      T ICachingCalculationStrategy<T>.CalculateValue()
      {
         // A separate flag is used instead of checking the stored value, so a null or default
         // result is cached too and does not cause the delegate to run again.
         if (!m_CacheIsValid)
         {
            m_CachedValue = m_CalculateValue.Invoke();
            m_CacheIsValid = true;
         }
         return m_CachedValue;
      }

      void ICachingCalculationStrategy<T>.Invalidate()
      {
         m_CacheIsValid = false;
      }
   }
}
