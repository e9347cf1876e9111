// Signature pad on <canvas id="signature"> (imported by SignatureCanvas): pointer strokes are drawn on the
// canvas; the data is a PNG data URL, empty while nothing is drawn.
let canvas, ctx, drawing = false, empty = true;

function point(e) {
    const r = canvas.getBoundingClientRect();
    return [(e.clientX - r.left) * canvas.width / r.width, (e.clientY - r.top) * canvas.height / r.height];
}

export function SignatureRender() {
    canvas = document.getElementById('signature');
    ctx = canvas.getContext('2d');
    ctx.lineWidth = 3;
    ctx.lineCap = ctx.lineJoin = 'round';
    canvas.style.touchAction = 'none';
    canvas.addEventListener('pointerdown', e => {
        drawing = true;
        canvas.setPointerCapture(e.pointerId);
        ctx.beginPath();
        ctx.moveTo(...point(e));
    });
    canvas.addEventListener('pointermove', e => {
        if (!drawing) return;
        ctx.lineTo(...point(e));
        ctx.stroke();
        empty = false;
    });
    ['pointerup', 'pointercancel'].forEach(n => canvas.addEventListener(n, () => drawing = false));
    empty = true;
}

export function SignatureIsEmpty() { return empty; }

export function SignatureGetData() { return empty ? '' : canvas.toDataURL('image/png'); }

export function SignatureClear() {
    ctx.clearRect(0, 0, canvas.width, canvas.height);
    empty = true;
}
