namespace ClsService
{
    // The page only creates a PropertyService; none of its members is called.
    public class PropertyService
    {
    }
}
