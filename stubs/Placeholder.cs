namespace Telerik { }
