// Camera capture for a person's photo: the video feed, a frame taken from it, or an uploaded one.
export async function startVideo(videoId) {
    const video = document.getElementById(videoId);
    video.srcObject = await navigator.mediaDevices.getUserMedia({ video: true });
    await video.play();
}

function capture(videoId, canvasId) {
    const video = document.getElementById(videoId);
    const canvas = document.getElementById(canvasId);
    canvas.width = video.videoWidth;
    canvas.height = video.videoHeight;
    canvas.getContext('2d').drawImage(video, 0, 0);
    return canvas.toDataURL('image/jpeg');
}

export function getFrame(videoId, canvasId, dotNet) {
    dotNet.invokeMethodAsync('ProcessImage', capture(videoId, canvasId));
    return '';
}

export function saveFrame(videoId, canvasId, dotNet) {
    dotNet.invokeMethodAsync('ProcessImage', document.getElementById(canvasId).toDataURL('image/jpeg'));
    return '';
}

export function resetFrame(videoId, canvasId, dotNet) {
    const canvas = document.getElementById(canvasId);
    canvas.getContext('2d').clearRect(0, 0, canvas.width, canvas.height);
    dotNet.invokeMethodAsync('ProcessImage', '');
    return '';
}

export function setFrame(uploadId, canvasId) {
    const file = document.getElementById(uploadId).files[0];
    if (!file) return '';
    const image = new Image();
    image.onload = () => {
        const canvas = document.getElementById(canvasId);
        canvas.width = image.width;
        canvas.height = image.height;
        canvas.getContext('2d').drawImage(image, 0, 0);
    };
    image.src = URL.createObjectURL(file);
    return '';
}
