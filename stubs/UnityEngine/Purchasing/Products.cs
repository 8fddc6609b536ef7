// Stand-in for Unity IAP (UnityEngine.Purchasing), a billing service: a plain stand-in that answers unpaid.
// The products a store sells: definitions from the configuration builder, the products made from them, their
// collection, and the arguments of a paid purchase.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    /// <summary>A product as configured: its general id, the id in the store (the same here) and its type.</summary>
    public class ProductDefinition
    {
        internal ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; }

        public string storeSpecificId { get; }

        internal ProductType type { get; }
    }

    /// <summary>A product the initialised store sells.</summary>
    public class Product
    {
        internal Product(ProductDefinition definition, bool availableToPurchase)
        {
            this.definition = definition;
            this.availableToPurchase = availableToPurchase;
        }

        public ProductDefinition definition { get; }

        public bool availableToPurchase { get; }
    }

    /// <summary>The initialised store's products.</summary>
    public class ProductCollection
    {
        internal readonly List<Product> all;

        internal ProductCollection(List<Product> products)
        {
            all = products;
        }

        /// <summary>The product with this id (or, failing that, this store-specific id); null if the store has none.</summary>
        public Product WithID(string id)
        {
            Product found = all.Find(p => p.definition.id == id);
            return found ?? all.Find(p => p.definition.storeSpecificId == id);
        }
    }

    /// <summary>A paid purchase handed to IStoreListener.ProcessPurchase.</summary>
    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }
}
