// The collector matches names with PrivaLio's AD_Utils (053), as Ellavan.SQLA.Library does.
global using AD_Utils = PrivaLio.AD_Utils;
