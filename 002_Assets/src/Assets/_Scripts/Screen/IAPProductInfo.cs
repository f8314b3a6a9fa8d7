/*
 * Fills a product display with its name and icon, looking the name up through the purchase
 * singleton and rebuilding the text mesh.
 */
using UnityEngine;

public class IAPProductInfo : MonoBehaviour
{
    public SpriteRenderer iconRenderer;

    public RallanorTextMesh productName;
    
    public void SetProduct(ActionAreaDatabase.ProductGroup product)
    {
        var iap = RalvonexIAP.instance;
        if (iap != null)
        {
            RalvonexIAP.ProductInfo info = iap.GetProductInfo(product.productID);
            // If the singleton or the product info is missing, nothing is changed and earlier text
            // and icon remain.
            if (info != null)
            {
                productName.text = info.name;
                // Rebuilds the mesh so the new name is drawn.
                productName.RegenerateMesh();
                iconRenderer.sprite = product.productIcons[0].icon;
            }
        }
    }
}
