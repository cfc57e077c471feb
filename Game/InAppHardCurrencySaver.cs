/*
 * Remembers how much hard currency an in-app purchase grants, keyed by transaction id, so the
 * amount can be recovered later. A caller sets the pending amount with AddQuantity.
 * StoreCurrentQuantityForTransaction then binds that amount to a transaction and writes it to
 * PlayerPrefs under the IAP_HC_Q_ prefix. GetQuantityForTransaction reads from memory first and
 * falls back to PlayerPrefs. RemoveQuantityForTransaction deletes both copies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InAppHardCurrencySaver
{
    private const string IAP_HC_QUANTITIES_KEY = "IAP_HC_Q_";

    private Dictionary<string, int> quantityForTransaction;

    private int currentQuantity;

    public InAppHardCurrencySaver()
    {
        quantityForTransaction = new Dictionary<string, int>();
        currentQuantity = 0;
    }

    public void AddQuantity(int hcQuantity)
    {
        // Replaces the pending amount rather than adding to it, and storing does not reset it.
        currentQuantity = hcQuantity;
    }

    public void RemoveQuantityForTransaction(string transactionId)
    {
        // Only ids already in the dictionary, from storing or from an earlier lookup, are deleted.
        if (string.IsNullOrEmpty(transactionId) || !quantityForTransaction.ContainsKey(transactionId))
        {
            return;
        }
        quantityForTransaction.Remove(transactionId);
        PlayerPrefs.DeleteKey("IAP_HC_Q_" + transactionId);
        PlayerPrefs.Save();
    }

    public void StoreCurrentQuantityForTransaction(string transactionId)
    {
        // A zero or negative pending amount stores nothing, as happens before any AddQuantity
        // call.
        if (string.IsNullOrEmpty(transactionId) || currentQuantity <= 0 || quantityForTransaction == null)
        {
            return;
        }
        // Example: AddQuantity(50) followed by storing for "t1" writes the key IAP_HC_Q_t1 with
        // the value 50.
        quantityForTransaction[transactionId] = currentQuantity;
        SaveQuantities();
    }

    public int GetQuantityForTransaction(string transactionId)
    {
        if (string.IsNullOrEmpty(transactionId) || quantityForTransaction == null)
        {
            return 0;
        }
        // A value found in PlayerPrefs is cached in the dictionary by LoadQuantity before it is
        // returned.
        if (!quantityForTransaction.ContainsKey(transactionId) && !LoadQuantity(transactionId))
        {
            return 0;
        }
        return quantityForTransaction[transactionId];
    }

    private void SaveQuantities()
    {
        if (quantityForTransaction.Count <= 0)
        {
            return;
        }
        using (Dictionary<string, int>.Enumerator enumerator = quantityForTransaction.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<string, int> current = enumerator.Current;
                PlayerPrefs.SetInt("IAP_HC_Q_" + current.Key, current.Value);
            }
        }
        PlayerPrefs.Save();
    }

    private bool LoadQuantity(string transactionId)
    {
        if (!PlayerPrefs.HasKey("IAP_HC_Q_" + transactionId))
        {
            return false;
        }
        quantityForTransaction[transactionId] = PlayerPrefs.GetInt("IAP_HC_Q_" + transactionId);
        return true;
    }
}
