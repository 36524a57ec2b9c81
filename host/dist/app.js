console.log('BackEnd.Host dist');
//# sourceMappingURL=app.js.map
