// Follows the browser's colour scheme while no theme is stored.
window.matchMedia('(prefers-color-scheme: dark)').addEventListener('change', e => {
    if (!localStorage.getItem('theme'))
        document.documentElement.setAttribute('data-bs-theme', e.matches ? 'dark' : 'light');
});
