// The Options window's annotation preview (HudOptionPreviewViewModel) opens this file from beside DebuggerShared.dll:
// the identifiers of its first if statement are annotated, thisIsTrue and thisIsFalse in the true and false colours.
class Customer
{
    public string Name;
    public int Age;
}

class HudPreview
{
    void Greet(Customer customer, bool thisIsTrue, bool thisIsFalse)
    {
        if (thisIsTrue && !thisIsFalse && customer.Age > 18)
        {
            System.Console.WriteLine("Hello " + customer.Name);
        }
    }
}
