namespace CalvaRia.Bel
{
    public partial class LightTaskHelper //任务分配类
    {
    }
}
