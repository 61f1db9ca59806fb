/*
 * Holds one purchasable item read from the start-up JSON, plus the store SKU details that the
 * billing manager attaches later.
 */
using UnityEngine;

public class ProductData
{
	// JsonのProudctDataの情報
	public string id;
	public string product_id;
	public ProductType product_type;
	public string recovery_value;

	// ProductDataのPriceTextなどを参照するための情報
	// サーバーに保存している課金ID(sku)
	public Prime31.GoogleSkuInfo sku;

	public ProductData( JSONObject data )
	{
		id = data["id"].str;
		// id and value may be JSON strings or numbers; a null str means the field is numeric, so
		// the number is converted to text.
		if ( id == null ) { id = data["id"].n.ToString(); }
		product_id = data[ "product_id" ].str;
		// type must match an enum name exactly, or Enum.Parse throws.
		product_type = ( ProductType )System.Enum.Parse( typeof( ProductType ), data[ "type" ].str );
		recovery_value = data[ "value" ].str;
		if ( recovery_value == null ) { recovery_value = data["value"].n.ToString(); }
	}

  public string GetPriceText()
  {
    return sku.price;
  }

	public override string ToString()
	{
	return string.Format( "<product data> id={0} product_id={1} product_type={2} recovery_value={3}",
											  id, product_id, product_type,
												recovery_value );
	}
	public enum ProductType
	{
		heart = 0,
		special_branch,
		extra_senario,
		special_route_branch,
	}

}
