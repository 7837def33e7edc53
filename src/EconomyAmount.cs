/*
 * Pairs a currency with a count, formats it as the count followed by a one-letter symbol, and
 * saves or loads both fields under the same key prefix.
 */
using System;
using UnityEngine;

[Serializable]
public struct EconomyAmount
{
  private const string CurrencyKey = "Currency";
  private const string CountKey = "Count";

  /// <summary>
  /// Unity can serialize the pair inline on assets, for example as a quest reward, because the type
  /// is marked serializable.
  /// </summary>
  public Currencies Currency;
  public int Count;

  public EconomyAmount(Currencies currency, int count)
  {
    this.Currency = currency;
    this.Count = count;
  }

  public override string ToString()
  {
    // For example, 50 coins give "50C". A currency without a symbol gives just the number.
    return this.Count + EconomyAmount.GetCurrencySymbol(this.Currency);
  }

  public static string GetCurrencySymbol(Currencies currency)
  {
    switch (currency)
    {
      case Currencies.Coins: return "C";
      case Currencies.Gems:  return "G";
      case Currencies.Lives: return "L";
      default:               return string.Empty;	
    }
  }

  /// <summary>
  /// Each field falls back on its own to the matching field of the default when its key is missing.
  /// The keys are the prefix plus "Currency" or "Count", so a prefix of "Quest.7.Reward." reads
  /// "Quest.7.Reward.Count".
  /// </summary>
  public static EconomyAmount Load(string keyPrefix, EconomyAmount def)
  {
    var amount = new EconomyAmount();

    amount.Currency = Persistence.GetEnum(keyPrefix + CurrencyKey, def.Currency);
    amount.Count    = Persistence.GetInt (keyPrefix + CountKey,    def.Count);

    return amount;
  }

  /// <summary>
  /// Writes the same two keys that the loader reads, so the same prefix must be passed to both.
  /// </summary>
  public void Save(string keyPrefix, Persistence.ISave save)
  {
    save.SetEnum(keyPrefix + CurrencyKey, this.Currency);
    save.SetInt (keyPrefix + CountKey,    this.Count);
  }
}
