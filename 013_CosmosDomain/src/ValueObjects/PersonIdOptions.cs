/*
 * Holds the culture used by person-id parsing as a provider delegate, which is evaluated on every
 * read of Culture. The default provider therefore follows the current culture, while a fixed
 * culture stays constant.
 */
using System;
using System.Globalization;
using Cosmos.Domain.Enums;

namespace Cosmos.Domain.ValueObjects;

public class PersonIdOptions
{
   /// <summary>
   /// Returns a new instance on each access, so changing it never affects other callers.
   /// </summary>
   public static PersonIdOptions Default => new();

   public CultureInfo Culture => _cultureProvider();

   public void UseFixedCulture(CultureInfo? culture)
   {
      // Passing null reverts to the current-culture provider.
      _cultureProvider = culture is null ? DefaultCultureProvider : () => culture;
   }

   public void UseCultureProvider(Func<CultureInfo> cultureProvider)
   {
      _cultureProvider = cultureProvider ?? throw new ArgumentNullException(nameof(cultureProvider));
   }

   public void ClearCultureOverride()
   {
      _cultureProvider = DefaultCultureProvider;
   }

   public virtual PersonIdOptions Clone()
   {
      var clone = new PersonIdOptions();
      clone._cultureProvider = _cultureProvider;

      return clone;
   }

   protected void CopyFrom(PersonIdOptions? other)
   {
      if (other is null)
      {
         return;
      }

      _cultureProvider = other._cultureProvider;
   }

   private static readonly Func<CultureInfo> DefaultCultureProvider = () => CultureInfo.CurrentCulture;
   /// <summary>
   /// Marked volatile so that a provider swapped on one thread is seen by reads on other threads.
   /// </summary>
   private volatile Func<CultureInfo> _cultureProvider = DefaultCultureProvider;
}
