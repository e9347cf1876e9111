// Light, dark or automatic colour scheme, kept in the browser.
export function getTheme() {
    return localStorage.getItem('theme') || 'auto';
}

export function setTheme(theme) {
    if (theme === 'auto') {
        localStorage.removeItem('theme');
        theme = window.matchMedia('(prefers-color-scheme: dark)').matches ? 'dark' : 'light';
    } else {
        localStorage.setItem('theme', theme);
    }
    document.documentElement.setAttribute('data-bs-theme', theme);
}
