using System.Reflection;

// The product name the program shows and files its data under; the Outlook add-in finds the
// running program and its drop folder by this name.
[assembly: AssemblyProduct("Galbemex Byråstöd")]
