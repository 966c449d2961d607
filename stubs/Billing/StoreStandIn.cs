// Plain stand-in for the phone's app store (its in-app billing service), not the real store. It lists the products the
// app registers, each with a price in the storefront's currency; it answers every purchase as cancelled by the player,
// unless a test's own call has set NextPurchaseSucceeds; and it remembers, for the run, the non-consumables and the
// subscriptions (until their period ends) that the store account owns, so that the app can restore them. Nothing is
// charged, nothing leaves the machine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Billing
{
    public enum ProductKind { Consumable, NonConsumable, Subscription }

    /// <summary>How the store's purchase sheet closed.</summary>
    public enum PurchaseAnswer { Paid, Cancelled, AlreadyOwned, UnknownProduct }

    /// <summary>What the store shows for one product in one storefront.</summary>
    public sealed class StoreProduct
    {
        public string Id;
        public ProductKind Kind;
        public string Title;
        public string Description;
        public decimal Price;
        public string CurrencyCode;
        public string PriceString;
    }

    public static class StoreStandIn
    {
        /// <summary>Only a test sets this: the next purchase sheet is paid instead of cancelled (used up by that sheet).</summary>
        public static bool NextPurchaseSucceeds;

        /// <summary>The store account's country.</summary>
        public static string Storefront = "GB";

        /// <summary>How long the purchase sheet stays up before it answers (0: it answers at once).</summary>
        public static float AnswerDelaySeconds = 1f;

        /// <summary>A subscription bought now is owned for this long.</summary>
        public static TimeSpan SubscriptionPeriod = TimeSpan.FromDays(7);

        // Storefront: currency, price factor on the console's tier price, currency symbol, symbol written after the amount.
        static readonly Dictionary<string, (string currency, decimal factor, string symbol, bool after)> s_storefronts =
            new Dictionary<string, (string, decimal, string, bool)>
            {
                { "US", ("USD", 1m, "$", false) },
                { "GB", ("GBP", 1m, "£", false) },
                { "SE", ("SEK", 10m, " kr", true) },
                { "DK", ("DKK", 7m, " kr.", true) },
                { "BR", ("BRL", 5m, "R$", false) },
            };

        static readonly Dictionary<string, ProductKind> s_registered = new Dictionary<string, ProductKind>();
        static readonly HashSet<string> s_ownedNonConsumables = new HashSet<string>();
        static readonly Dictionary<string, DateTime> s_subscriptionEnds = new Dictionary<string, DateTime>();

        /// <summary>The app registers its products; the store answers with what it shows for each in the account's storefront.</summary>
        public static StoreProduct[] Connect(IEnumerable<KeyValuePair<string, ProductKind>> products)
        {
            foreach (var p in products)
            {
                if (!string.IsNullOrEmpty(p.Key) && !s_registered.ContainsKey(p.Key)) s_registered.Add(p.Key, p.Value);
            }
            Debug.Log("[Store] connected: " + s_registered.Count + " products, storefront " + Storefront);
            return s_registered.Keys.Select(id => GetProduct(id, Storefront)).Where(p => p != null).ToArray();
        }

        /// <summary>The product as a storefront shows it; null for a product not registered or a storefront the store does not serve.</summary>
        public static StoreProduct GetProduct(string productId, string storefront)
        {
            if (productId == null || storefront == null || !s_registered.TryGetValue(productId, out var kind)) return null;
            if (!s_storefronts.TryGetValue(storefront.ToUpperInvariant(), out var front)) return null;
            // The tier price (in USD) of the product's kind.
            decimal tier = kind == ProductKind.Consumable ? 0.99m : kind == ProductKind.Subscription ? 2.99m : 4.99m;
            // Local prices end in .99 as stores' price tiers do: 0.99 USD is 9.99 SEK.
            decimal price = front.factor == 1m ? tier : Math.Round(tier * front.factor + 0.01m) - 0.01m;
            string amount = price.ToString("0.00", CultureInfo.InvariantCulture);
            return new StoreProduct
            {
                Id = productId,
                Kind = kind,
                Title = productId,
                Description = string.Empty,
                Price = price,
                CurrencyCode = front.currency,
                PriceString = front.after ? amount + front.symbol : front.symbol + amount,
            };
        }

        /// <summary>Whether the account owns the product now: a non-consumable bought, or a subscription within its period.</summary>
        public static bool IsOwned(string productId)
        {
            if (productId == null) return false;
            if (s_ownedNonConsumables.Contains(productId)) return true;
            return s_subscriptionEnds.TryGetValue(productId, out DateTime end) && DateTime.UtcNow < end;
        }

        /// <summary>What a restore gives back: the products owned now.</summary>
        public static string[] OwnedProducts() =>
            s_ownedNonConsumables.Concat(s_subscriptionEnds.Keys.Where(IsOwned)).Distinct().ToArray();

        /// <summary>Opens the purchase sheet; it answers once, after AnswerDelaySeconds (at once when that is 0).</summary>
        public static void Purchase(string productId, Action<PurchaseAnswer> onAnswer)
        {
            if (productId == null || !s_registered.ContainsKey(productId))
            {
                Answer(productId, PurchaseAnswer.UnknownProduct, onAnswer);
                return;
            }
            if (s_registered[productId] != ProductKind.Consumable && IsOwned(productId))
            {
                Answer(productId, PurchaseAnswer.AlreadyOwned, onAnswer);
                return;
            }
            if (AnswerDelaySeconds <= 0f)
            {
                Decide(productId, onAnswer);
                return;
            }
            var sheet = new GameObject("StoreSheet").AddComponent<StoreSheet>();
            UnityEngine.Object.DontDestroyOnLoad(sheet.gameObject);
            sheet.Open(productId, AnswerDelaySeconds, onAnswer);
        }

        /// <summary>Forgets the account's products and settings (a fresh store account).</summary>
        public static void Reset()
        {
            NextPurchaseSucceeds = false;
            Storefront = "GB";
            AnswerDelaySeconds = 1f;
            SubscriptionPeriod = TimeSpan.FromDays(7);
            s_registered.Clear();
            s_ownedNonConsumables.Clear();
            s_subscriptionEnds.Clear();
        }

        internal static void Decide(string productId, Action<PurchaseAnswer> onAnswer)
        {
            if (!NextPurchaseSucceeds)
            {
                Answer(productId, PurchaseAnswer.Cancelled, onAnswer);
                return;
            }
            NextPurchaseSucceeds = false;
            switch (s_registered[productId])
            {
                case ProductKind.NonConsumable:
                    s_ownedNonConsumables.Add(productId);
                    break;
                case ProductKind.Subscription:
                    s_subscriptionEnds[productId] = DateTime.UtcNow + SubscriptionPeriod;
                    break;
            }
            Answer(productId, PurchaseAnswer.Paid, onAnswer);
        }

        static void Answer(string productId, PurchaseAnswer answer, Action<PurchaseAnswer> onAnswer)
        {
            Debug.Log("[Store] purchase " + productId + ": " + answer);
            onAnswer?.Invoke(answer);
        }
    }

    /// <summary>The store's purchase sheet over the app, up until it answers.</summary>
    public sealed class StoreSheet : MonoBehaviour
    {
        string _productId;
        float _timeLeft;
        Action<PurchaseAnswer> _onAnswer;
        bool _answered;

        internal void Open(string productId, float seconds, Action<PurchaseAnswer> onAnswer)
        {
            _productId = productId;
            _timeLeft = seconds;
            _onAnswer = onAnswer;
        }

        void Update()
        {
            if (_answered) return;
            _timeLeft -= Time.unscaledDeltaTime;
            if (_timeLeft > 0f) return;
            _answered = true;
            Destroy(gameObject);
            StoreStandIn.Decide(_productId, _onAnswer);
        }
    }
}
