/*
 * Holds the action areas, the product groups that list them, and the set of bought product IDs,
 * which is stored in one Storage cell as newline-separated text. The purchase queries and
 * UpdateProduct load that set lazily through EnsureInitialized, so Initialize needs an explicit
 * call only to reload it. A product also counts as purchased when each of its areas is purchased
 * through other products. Unlocking adds story-completion rules on top of purchase. UpdateProduct
 * edits the set in memory and writes it back only when asked.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// The action areas and the product groups that sell them, with the saved purchase state of the products.
/// An area is purchased when a free product or a purchased product contains it.
/// </summary>
public class ActionAreaDatabase : ScriptableObject
{
    [System.Serializable]
    public class ActionArea
    {
        public string areaID;
        public string storyBook;
        public string requireAreaID;
        public bool IsAlwaysAvailable;
    }

    [System.Serializable]
    public class ProductIcon
    {
        public string name;
        public Sprite icon;
        public Color color = Color.white;
    }

    [System.Serializable]
    public class ProductGroup
    {
        public string productID;
        public bool free;
        public string[] areaIDs = new string[0];
        public ProductIcon[] productIcons = new ProductIcon[0];
        public Sprite[] productScreenshots = new Sprite[0];
    }

    /// <summary>
    /// Storage cell holding the bought product IDs, one per line.
    /// </summary>
    private const string StorageCellKey = "purchased_products";

    public ActionArea[] actionAreas = new ActionArea[0];
    public ProductGroup[] productGroups = new ProductGroup[0];

    /// <summary>
    /// Bought product IDs, kept without duplicates or empty entries; free products need not appear
    /// here because the queries check the free flag separately.
    /// </summary>
    private List<string> purchasedProducts = new List<string>();
    private bool initialized = false;

    /// <summary>
    /// Reloads the purchase state of the products from the storage.
    /// </summary>
    public void Initialize()
    {
        // Set before reading, so a missing cell still counts as loaded and later queries don't
        // retry the read.
        initialized = true;
        // Clearing first makes this a reload, which drops changes made through UpdateProduct
        // without saving.
        purchasedProducts.Clear();

        string data;
        if (Storage.TryGetCellDataString(StorageCellKey, out data))
        {
            // Example: "a\r\n\nb\na" splits into "a\r", "b" and "a"; trimming and the duplicate
            // check then leave a and b.
            var productIDs = data.Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < productIDs.Length; i++)
            {
                string productID = productIDs[i].Trim();
                // Entries holding only whitespace become empty after Trim and are skipped.
                if (productID.Length > 0 && !purchasedProducts.Contains(productID))
                {
                    purchasedProducts.Add(productID);
                }
            }
        }
    }

    /// <summary>
    /// Returns the first area with a matching ID, skipping null entries; null when nothing matches
    /// or the array is null.
    /// </summary>
    public ActionArea GetArea(string areaID)
    {
        if (actionAreas != null)
        {
            for (int i = 0; i < actionAreas.Length; i++)
            {
                if (actionAreas[i] != null && actionAreas[i].areaID == areaID)
                {
                    return actionAreas[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first product group with a matching ID, skipping null entries; null when nothing
    /// matches.
    /// </summary>
    public ProductGroup GetProduct(string productID)
    {
        if (productGroups != null)
        {
            for (int i = 0; i < productGroups.Length; i++)
            {
                if (productGroups[i] != null && productGroups[i].productID == productID)
                {
                    return productGroups[i];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Gets the free product with the given ID, or the first free product if none has that ID.
    /// </summary>
    public ProductGroup GetFreeProduct(string productID)
    {
        // The first free product in array order, returned as the fallback.
        ProductGroup firstFree = null;
        if (productGroups != null)
        {
            for (int i = 0; i < productGroups.Length; i++)
            {
                ProductGroup product = productGroups[i];
                if (product == null || !product.free)
                {
                    continue;
                }

                if (product.productID == productID)
                {
                    return product;
                }

                if (firstFree == null)
                {
                    firstFree = product;
                }
            }
        }

        return firstFree;
    }

    /// <summary>
    /// Returns a new array each call, in productGroups order, free or not; empty when no group
    /// lists the area.
    /// </summary>
    public ProductGroup[] FindProductsContainingArea(string areaID)
    {
        List<ProductGroup> products = new List<ProductGroup>();
        if (productGroups != null)
        {
            for (int i = 0; i < productGroups.Length; i++)
            {
                if (ContainsArea(productGroups[i], areaID))
                {
                    products.Add(productGroups[i]);
                }
            }
        }

        return products.ToArray();
    }

    /// <summary>
    /// A product is purchased when it is free, when it was bought, or when all its areas are purchased through other products.
    /// </summary>
    public bool IsProductPurchased(string productID)
    {
        EnsureInitialized();

        ProductGroup product = GetProduct(productID);
        if (product != null && product.free)
        {
            return true;
        }

        // Checked by ID even when no group has that ID, so a stored ID counts as purchased on its
        // own.
        if (purchasedProducts.Contains(productID))
        {
            return true;
        }

        // Example: P lists areas A and B, free F lists A, bought Q lists B, so P counts as
        // purchased. A product with no areas falls through to false.
        if (product != null && product.areaIDs != null && product.areaIDs.Length > 0)
        {
            for (int i = 0; i < product.areaIDs.Length; i++)
            {
                if (!IsAreaPurchased(product.areaIDs[i]))
                {
                    return false;
                }
            }
            return true;
        }

        return false;
    }

    public bool IsAreaPurchased(string areaID)
    {
        EnsureInitialized();

        if (productGroups != null)
        {
            for (int i = 0; i < productGroups.Length; i++)
            {
                ProductGroup product = productGroups[i];
                // ContainsArea is false for a null product, so the free check never reads a null.
                if (ContainsArea(product, areaID) && (product.free || purchasedProducts.Contains(product.productID)))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// An area is unlocked when it is purchased and either always available, without a required area,
    /// the first area of an owned product, already completed, or its required area's story is completed.
    /// </summary>
    public bool IsAreaUnlocked(string areaID)
    {
        // An area that isn't purchased stays locked whatever the story progress.
        if (!IsAreaPurchased(areaID))
        {
            return false;
        }

        ActionArea area = GetArea(areaID);
        // A purchased area with no entry in actionAreas counts as unlocked.
        if (area == null || area.IsAlwaysAvailable || string.IsNullOrEmpty(area.requireAreaID))
        {
            return true;
        }

        if (IsFirstAreaOfOwnedProduct(areaID) || HasCompletedStory(area.storyBook, area.areaID))
        {
            return true;
        }

        ActionArea requiredArea = GetArea(area.requireAreaID);
        // When the required area has no entry, its story is looked up in the dependent area's
        // book.
        string requiredStoryBook = (requiredArea != null) ? requiredArea.storyBook : area.storyBook;
        return HasCompletedStory(requiredStoryBook, area.requireAreaID);
    }

    /// <summary>
    /// Marks a product as purchased or not, and saves the purchase state if asked.
    /// </summary>
    public void UpdateProduct(string productID, bool purchased, bool save)
    {
        // Loading first keeps a later lazy Initialize from clearing this change.
        EnsureInitialized();

        // Null and empty IDs are ignored, so the stored text never gets empty lines from here.
        if (string.IsNullOrEmpty(productID))
        {
            return;
        }

        if (purchased)
        {
            if (!purchasedProducts.Contains(productID))
            {
                purchasedProducts.Add(productID);
            }
        }
        else
        {
            // Remove does nothing when the ID is absent.
            purchasedProducts.Remove(productID);
        }

        if (save)
        {
            // Saving writes the whole list, including earlier changes made without saving.
            SavePurchases();
        }
    }

    private void EnsureInitialized()
    {
        if (!initialized)
        {
            Initialize();
        }
    }

    private void SavePurchases()
    {
        // Joined with '\n' and no trailing separator, matching the split in Initialize; for
        // example [a, b] becomes "a\nb", and an empty list uploads empty text.
        var builder = new StringBuilder();
        for (int i = 0; i < purchasedProducts.Count; i++)
        {
            if (i > 0)
            {
                builder.Append('\n');
            }

            builder.Append(purchasedProducts[i]);
        }

        // A synchronization is queued only when Upload returns true and Storage reports it isn't
        // synchronized.
        if (Storage.Upload(StorageCellKey, builder))
        {
            if (!Storage.IsSynchronized)
            {
                Storage.QueueSynchronize();
            }
        }
    }

    /// <summary>
    /// Only element 0 of a product's areaIDs is compared, so an area at a later position doesn't
    /// match.
    /// </summary>
    private bool IsFirstAreaOfOwnedProduct(string areaID)
    {
        if (productGroups != null)
        {
            for (int i = 0; i < productGroups.Length; i++)
            {
                ProductGroup product = productGroups[i];
                if (product != null && product.areaIDs != null && product.areaIDs.Length > 0 && product.areaIDs[0] == areaID
                    && (product.free || purchasedProducts.Contains(product.productID)))
                {
                    return true;
                }
            }
        }

        return false;
    }

    private static bool ContainsArea(ProductGroup product, string areaID)
    {
        if (product == null || product.areaIDs == null)
        {
            return false;
        }

        // Array.IndexOf compares with string equality, so the match is exact and case-sensitive.
        return System.Array.IndexOf(product.areaIDs, areaID) >= 0;
    }

    private static bool HasCompletedStory(string storyBook, string areaID)
    {
        // Null or empty area IDs count as not completed, without asking PlayerProgression.
        if (string.IsNullOrEmpty(areaID))
        {
            return false;
        }

        // A null story book is passed on as an empty string.
        return PlayerProgression.HasCompletedStory(storyBook ?? string.Empty, areaID);
    }
}
