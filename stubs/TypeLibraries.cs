// The COM type libraries of the outside components the server uses, and the compiler's
// Microsoft.VisualC: the module names them and calls nothing in them, so each is declared empty.
namespace lIFRBuilderALib { }
namespace lINtCCanO25Lib { }
namespace Microsoft.VisualC { }
