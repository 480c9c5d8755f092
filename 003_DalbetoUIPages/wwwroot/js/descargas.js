// downloadTextFile(nombreArchivo, contenido): the VAT book exports (ExportLibroIvaDigital and
// ExportLibroIvaDigitalCompras) hand over the text they built; the browser downloads it as a file
// of that name.
window.downloadTextFile = function (nombreArchivo, contenido) {
    const url = URL.createObjectURL(new Blob([contenido], { type: "text/plain;charset=utf-8" }));
    const a = document.createElement("a");
    a.href = url;
    a.download = nombreArchivo;
    document.body.appendChild(a);
    a.click();
    a.remove();
    setTimeout(() => URL.revokeObjectURL(url), 0);
};
