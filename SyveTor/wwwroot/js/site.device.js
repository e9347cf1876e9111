// Kiosk idle timer (imported by SelfCheckinDeviceContainer): after ms without touch, pointer or key input the
// device page reloads, which starts the kiosk dialog afresh.
let timer, timeout;
const restart = () => { clearTimeout(timer); timer = setTimeout(() => location.reload(), timeout); };

export function idleTimer(ms) {
    if (timeout === undefined)
        ['pointerdown', 'keydown', 'touchstart'].forEach(e => document.addEventListener(e, restart, true));
    timeout = ms;
    restart();
}
