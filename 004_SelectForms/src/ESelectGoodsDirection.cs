/*
 * Layout choices for UcSelectGoods: its three label-and-box pairs in one row or one column.
 */
namespace SelectForms
{

    /// <summary>
    /// 选择商品信息的控件的排列方向
    /// </summary>
    public enum ESelectGoodsDirection
    {
        Vertical = 0,
        Horizontal = 1
    }
}
