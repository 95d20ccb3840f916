namespace System.Windows { }
