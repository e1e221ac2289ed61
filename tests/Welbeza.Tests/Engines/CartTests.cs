/*
 * Checks that Cart.ClearFromCart removes only the asset it names. The test builds a user with a
 * two-asset cart through EngineData.Create, clears the first asset, and reads the cart back with
 * PasteFromCart. The XML returned by Create supplies the USERID, CARTID and asset ids that the
 * later calls and checks need.
 */
using System;
using System.Xml;
using Welbeza.Services.Engines;
using Xunit;

namespace Welbeza.Tests.Engines
{
    public class CartTests
    {
        [Fact]
        public void ClearFromCartTakesOnlyTheNamedAssetOutOfTheUsersCart()
        {
            XmlElement objUser = EngineData.Create("<USER><LOGINNAME>cart-owner</LOGINNAME><USER_CART TYPE='RELATION'><CART><MARKEDASDELETED>0</MARKEDASDELETED>" +
                "<CART_DIGITALASSET TYPE='RELATION'><DIGITALASSET><NAME>A</NAME><MARKEDASDELETED>0</MARKEDASDELETED></DIGITALASSET>" +
                "<DIGITALASSET><NAME>B</NAME><MARKEDASDELETED>0</MARKEDASDELETED></DIGITALASSET></CART_DIGITALASSET></CART></USER_CART></USER>");
            // The user id is read from the Create result, which holds the ids filled in on store.
            ulong ulUser = ulong.Parse(EngineData.Text(objUser, "USERID"));
            XmlNodeList objAssets = objUser.SelectNodes("USER_CART/CART/CART_DIGITALASSET/DIGITALASSET/DIGITALASSETID");
            Cart objCart = new Cart(ulUser, "English", EngineData.Tenant);
            string strCart = null;
            XmlDocument objCartDoc = new XmlDocument();

            // The asset to clear is identified by its DIGITALASSETID alone.
            Assert.Null(objCart.ClearFromCart("<CARTCONTENT><CART_DIGITALASSET><DIGITALASSET><DIGITALASSETID>" + objAssets[0].InnerText + "</DIGITALASSETID></DIGITALASSET></CART_DIGITALASSET></CARTCONTENT>"));
            // The template lists DIGITALASSETID and MARKEDASDELETED without values. The result,
            // written to strCart, is checked for both fields below.
            Assert.Null(objCart.PasteFromCart("<CARTCONTENTS><CART_DIGITALASSET><DIGITALASSET><DIGITALASSETID/><MARKEDASDELETED/></DIGITALASSET></CART_DIGITALASSET></CARTCONTENTS>", ref strCart));
            objCartDoc.LoadXml(strCart);

            Assert.Equal(EngineData.Text(objUser, "USER_CART/CART/CARTID"), EngineData.Text(objCartDoc, "CARTCOLLECTION/CART/CARTID"));
            // One asset left shows the cleared asset is gone from the list. The next check also
            // needs the remaining asset to be B, with MARKEDASDELETED 0.
            Assert.Equal(1, objCartDoc.SelectNodes("CARTCOLLECTION/CART/CART_DIGITALASSET/DIGITALASSET").Count);
            Assert.Equal(objAssets[1].InnerText, EngineData.Text(objCartDoc, "CARTCOLLECTION/CART/CART_DIGITALASSET/DIGITALASSET[MARKEDASDELETED='0']/DIGITALASSETID"));
        }
    }
}
