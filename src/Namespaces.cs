namespace Io.AutoGen { }
namespace Crosstales { }
